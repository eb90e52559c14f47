using Autofac;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Input.IoC
{
	/// <summary>
	/// Self-contained module for drag and drop handlers. Registers:
	/// - IDragItemHandler implementations: DesignTool, Symbol, Gadget, Image and Video drag items
	///
	/// These handlers process drag events for different item types (images, videos, designTools, symbols, etc.)
	/// and integrate with the design mode system to enable drag and drop functionality.
	/// </summary>
	class DragHandlersModule : Autofac.Module
	{
		/// <summary>
		/// All five are registered as IDragItemHandler, so resolving
		/// IEnumerable&lt;IDragItemHandler&gt; gives each of them; each one checks item.Type
		/// itself.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			// Register DragItemHandler implementations
			builder.RegisterType<PelteMex.Rubicon.Input.DragHandlers.DesignToolDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
			builder.RegisterType<PelteMex.Rubicon.Input.DragHandlers.DragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
			// This one comes from the Design namespace, not from Input.DragHandlers.
			builder.RegisterType<PelteMex.Rubicon.Design.DragHandlers.GadgetDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
			builder.RegisterType<PelteMex.Rubicon.Input.DragHandlers.ImageDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
			builder.RegisterType<PelteMex.Rubicon.Input.DragHandlers.VideoDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
		}
	}
}
