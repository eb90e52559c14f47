/*
 * Registers the symbol editor object under its own type and the thumbnail generator as the atom
 * image generator service.
 */
using Autofac;
using ProjectSys;

namespace PelteMex.Rubicon.Images.IoC
{
    public class ImagesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<SymbolEditorInterface>();
            builder.RegisterType<ThumbnailGenerator>().As<IAtomImageGenerator>();
        }
    }
}
