/*
 * Registers the drawing surface as IAtomCommander and as its own type, sharing one instance per
 * Autofac lifetime scope.
 */
using Autofac;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.IoC
{
    internal class DrawingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<ActivityDrawingSurfaceInterface>()         
                .As<IAtomCommander>()
                .AsSelf()
                .InstancePerLifetimeScope();
        }
    }
}
