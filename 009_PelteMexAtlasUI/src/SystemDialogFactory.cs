using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Atom;
using System.Reflection;
using PelteMex.Interfaces;


namespace PelteMex.AtlasUI
{
    /// <summary>
    /// Pgx-mediated way of instantiating a system dialog in such a way that concretion-chasing
    /// can be avoided in client code.  Clients must know both the type of the dialog they
    /// wish to instantiate and also the associated pgx file.
    /// </summary>
    public class SystemDialogFactory : ISystemDialogFactory
    {
        private Dictionary<Type, ConstructorInfo> _dialogTypeToConstructorMap;

        public SystemDialogFactory()
            : base()
        {
        }

        /// <summary>
        /// Builds a system dialog of specified type.  A concrete system dialog class based on SystemPopup
        /// will wrap a loaded pgx. The type parameter refers to the concrete dialog and is typically specified at
        /// the caller as an explicit cast or declaration.
        /// </summary>
        /// <typeparam name="T">The dialog type that must be a System Dialog type - based on the type of the wrapping pgx</typeparam>
        /// <param name="mainWindow">The window from which the dialog will be constructed - needed for resource look-ups in the pgx file</param>
        /// <param name="display">if true the newly-constructed Page has PageState.CurrentNoAnimation which is typically
        /// desirable behavior for actual window initialization.  If the window will
        /// not be displayed immediately, for instance in a right-panel control or text window,
        /// a false here disables the initialization animation.
        /// </param>
        /// <returns>the new SystemDialogPopupWrapper that may be cast to the specifid dialog type</returns>
        public T GetSystemDialog<T>(IMainWindow mainWindow, bool display)
            where T: IAtomSystemDialog
        {
            if (_dialogTypeToConstructorMap == null)
            {
                BuildMaps();
            }

            ConstructorInfo cinfo;

            // Returns default (null) when no dialog in this assembly implements T or when building
            // the maps failed.
            if (!_dialogTypeToConstructorMap.TryGetValue(typeof(T), out cinfo))
            {
                return default;
            }

            // Goes through object because the compiler cannot convert IAtomSystemDialog directly
            // to the generic T.
            T popup = (T)(object)(IAtomSystemDialog)cinfo.Invoke(new object[] { mainWindow, display });

            return popup;
        }

        private void BuildMaps()
        {
            try
            {
                var constructorParamsTypes = new Type[] { typeof(MainWindow), typeof(bool) };

                // Each dialog interface derived from IAtomSystemDialog maps to the constructor
                // (MainWindow, bool) of the class that implements it. Types without that
                // constructor are skipped, and if two classes share an interface ToDictionary
                // throws.
                _dialogTypeToConstructorMap =
                    Assembly.GetExecutingAssembly().GetTypes()
                        .Where(t => typeof(IAtomSystemDialog).IsAssignableFrom(t))
                        .Select(type => new { type, constructorInfo = type.GetConstructor(constructorParamsTypes) })
                        .Where(x => x.constructorInfo != null)
                        .SelectMany(x => x.type.GetInterfaces().Where(i => i != typeof(IAtomSystemDialog) && typeof(IAtomSystemDialog).IsAssignableFrom(i)).Select(i => new {type = i, x.constructorInfo}))
                        .ToDictionary(x => x.type, x => x.constructorInfo);
            }
            catch (Exception)
            {

            }
        }

    }
}
