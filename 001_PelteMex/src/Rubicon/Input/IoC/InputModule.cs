using Autofac;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.IoC;

namespace PelteMex.Rubicon.Input.IoC
{
	/// <summary>
	/// Self-contained module for input services. Registers:
	/// - MouseStateTracker and KeyboardStateTracker instances (SingleInstance)
	/// - NullOnScreenKeyboardController as IOnScreenKeyboardController
	/// - InputManager and InputInterface (InstancePerLifetimeScope)
	/// - RegisterBuildCallback for OnScreenKeyboardFactory.Instance
	/// </summary>
	public class InputModule : Autofac.Module
	{
		/// <summary>
		/// Both trackers are built here rather than by the container so the static getters below
		/// can close over the same instances the container hands out.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			var mouseStateTracker = new MouseStateTracker();
			builder.RegisterInstance(mouseStateTracker).As<IMouseStateTracker>().SingleInstance();

			// Wire up the mouse position getter for MouseState class
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMousePositionGetter(
				() => mouseStateTracker.Position);

			// Wire up the mouse buttons getter for MouseState class
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMouseButtonsGetter(
				() => mouseStateTracker.MouseButtons);

            builder.RegisterType<NullOnScreenKeyboardController>().As<IOnScreenKeyboardController>().SingleInstance();

			var keyboardStateTracker = new KeyboardStateTracker();
			builder.RegisterInstance(keyboardStateTracker).As<IKeyboardStateTracker>().SingleInstance();

			// Wire up the modifier keys getter for KeyState class
			global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.SetModiferKeysGetting(
				() => keyboardStateTracker.ModifierKeys);

			// One InputManager per scope serves both as itself and as IInputCommander.
			builder.RegisterType<InputManager>().AsSelf().As<PelteMex.Rubicon.IInputCommander>().InstancePerLifetimeScope();
			builder.RegisterType<InputInterface>().AsSelf().InstancePerLifetimeScope();

			// Runs once the container is built, so the static factory gets the registered keyboard
			// controller only after that point.
			builder.RegisterBuildCallback(container =>
			{
				// Ensure the OnScreenKeyboardFactory has an instance of the keyboard controller
				PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance = container.Resolve<IOnScreenKeyboardController>();
			});
		}
	}
}
