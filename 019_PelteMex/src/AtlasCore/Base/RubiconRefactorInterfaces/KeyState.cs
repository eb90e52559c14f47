namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
    
    /// <summary>
    /// The KeyState object can be used to retrieve information about the state of the 
    /// modifier keys on the keyboard, such as the CAPS LOCK key, and the NUM LOCK key.
    /// </summary>
    public static class KeyState 
    {
        /// <summary>
        /// Holds the platform's getter; stays null until SetModiferKeysGetting is called, and
        /// reading ModifierKeys before then throws a NullReferenceException.
        /// </summary>
        private static System.Func<Keys> _modifierKeysGetter;

        /// <summary>
        /// Sets the modifier keys getter func. This is usually injected by each platform. 
        /// </summary>
        /// <param name="getStateGetter"></param>
        public static void SetModiferKeysGetting(System.Func<Keys> getStateGetter)
        {
            // A later call replaces the earlier getter, so the last registration wins.
            _modifierKeysGetter = getStateGetter;
        }
        
        /// <summary>
        /// Gets the state of modifier keys for the keyboard.
        /// </summary>
        public static Keys ModifierKeys => _modifierKeysGetter.Invoke();
    }
}
