/*
 * Registers RichTextEditorInterface with Autofac under its own type, with default lifetime.
 */
using Autofac;

namespace PelteMex.Rubicon.RichText.IoC
{
    public class RichTextRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RichTextEditorInterface>().AsSelf();
        }
    }
}
