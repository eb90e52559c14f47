using System;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// Static service to identify the current user.
    /// </summary>
    public static class UserIdentity
    {
        /// <summary>
        /// Reads the operating system's user name for the current process on each call; no value is
        /// cached.
        /// </summary>
        public static string GetName() => Environment.UserName;
    }
}
