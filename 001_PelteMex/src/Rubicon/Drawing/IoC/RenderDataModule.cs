/*
 * Registers RenderDataGenerator as IRenderDataGenerator with Autofac's default lifetime, which
 * gives a new instance per resolution.
 */
using Autofac;
using PelteMex.Rubicon.Drawing.RenderData;

namespace PelteMex.Rubicon.Drawing.IoC
{
    internal class RenderDataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<RenderDataGenerator>()
                .As<IRenderDataGenerator>();
        }
    }
}
