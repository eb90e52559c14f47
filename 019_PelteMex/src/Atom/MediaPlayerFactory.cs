using System;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.Media;

namespace PelteMex.Atom
{
    /// <summary>
    /// Makes the media player of a media atom with the creator the host registers; Create throws if
    /// no creator has been set.
    /// </summary>
    public static class MediaPlayerFactory
    {
        private static Func<IMainWindowHost, Atom, IVideoPlayerCommander> _creator;

        /// <summary>
        /// Each call replaces any earlier creator.
        /// </summary>
        public static void SetCreator(Func<IMainWindowHost, Atom, IVideoPlayerCommander> creator)
        {
            _creator = creator;
        }

        public static IVideoPlayerCommander Create(IMainWindowHost mainWindowHost, Atom atomOwner)
        {
            if (_creator == null)
                throw new InvalidOperationException("No media player creator has been registered.");
            return _creator(mainWindowHost, atomOwner);
        }
    }
}
