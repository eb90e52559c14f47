using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
    
    /// <summary>
    /// The MouseState object can be used to retrieve information about the state of the 
    /// mouse button/buttons and the mouse position.
    /// </summary>
    public static class MouseState
    {
        /// <summary>
        /// Each getter stays null until its setter runs, and reading the matching property before
        /// then throws a NullReferenceException.
        /// </summary>
        private static Func<MouseButtons> _mouseButtonsGetter;
        private static Func<Point> _mousePositionGetter;

        public static void SetMouseButtonsGetter(Func<MouseButtons> mouseButtonGetting)
        {
            _mouseButtonsGetter = mouseButtonGetting;
        }

        public static void SetMousePositionGetter(Func<Point> mousePositionGetter)
        {
            _mousePositionGetter = mousePositionGetter;
        }

        /// <summary>
        /// Gets the state of the mouse buttons.
        /// </summary>
        public static MouseButtons MouseButtons => _mouseButtonsGetter.Invoke();

        /// <summary>
        /// Asked through the injected getter on every read, so two reads can give different points.
        /// </summary>
        public static Point Position => _mousePositionGetter.Invoke();
    }
}
