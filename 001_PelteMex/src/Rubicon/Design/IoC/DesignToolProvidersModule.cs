/*
 * Registers the four design tool providers and the async task tracker with one instance per
 * lifetime scope. Every component resolved in the same scope therefore shares one provider,
 * including the gadget that GadgetDragItemHandler sets on it.
 */
using Autofac;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Design.IoC
{
	public class DesignToolProvidersModule : Autofac.Module
	{
		protected override void Load(Autofac.ContainerBuilder builder)
		{
			builder.RegisterType<GadgetToolProvider>().InstancePerLifetimeScope();
			builder.RegisterType<SymbolToolProvider>().InstancePerLifetimeScope();
			builder.RegisterType<ImageToolProvider>().InstancePerLifetimeScope();
			builder.RegisterType<VideoToolProvider>().InstancePerLifetimeScope();
			// The image and video providers' pending loads, cancelled when the activity changes mode.
			builder.RegisterType<PelteMex.Rubicon.Infrastructure.AsyncTaskTracker>().As<PelteMex.Rubicon.Infrastructure.IAsyncTaskTracker>().InstancePerLifetimeScope();
		}
	}
}
