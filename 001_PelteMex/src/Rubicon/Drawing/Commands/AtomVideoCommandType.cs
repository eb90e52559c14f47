namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// None comes first, so a default value issues no video command.
    /// </summary>
    public enum AtomVideoCommandType
    {
        /// <summary>
        ///     No Command
        /// </summary>
        None,

        /// <summary>
        ///     Command to preload the video
        /// </summary>
        Preload,

        /// <summary>
        ///     Command to register callbacks
        /// </summary>
        RegisterCallbacks,

        /// <summary>
        ///     Command to start playing the video
        /// </summary>
        Play,

        /// <summary>
        ///     Command to pause the video
        /// </summary>
        Pause,

        /// <summary>
        ///     Command to jump backward
        /// </summary>
        JumpReverse,

        /// <summary>
        ///     Commoand to jump forward
        /// </summary>
        JumpForward,

        /// <summary>
        ///     Command to stop the video
        /// </summary>
        Stop,

        /// <summary>
        ///     Command to set the volume
        /// </summary>
        SetVolume,

        /// <summary>
        ///     Command to get the volume
        /// </summary>
        GetVolume,

        /// <summary>
        ///     Command to increase the system volume
        /// </summary>
        VolumeUp,

        /// <summary>
        ///     Command to decrease the system volume
        /// </summary>
        VolumeDown,

        /// <summary>
        ///     Command to determine whether the video playeris muted
        /// </summary>
        GetMuted,

        /// <summary>
        ///     Command to mute/unmute the video
        /// </summary>
        SetMuted,

        /// <summary>
        ///     Command to get whether the video is set to repeat
        /// </summary>
        GetRepeat,

        /// <summary>
        ///     Command to set whether the video repeats
        /// </summary>
        SetRepeat,

        /// <summary>
        ///     Command to get the video current position
        /// </summary>
        GetPosition,

        /// <summary>
        ///     Command to set the video current position
        /// </summary>
        SetPosition,

        /// <summary>
        ///     Command to get the length of a video
        /// </summary>
        GetDuration,

        /// <summary>
        ///     Command to get the current state of the video player
        /// </summary>
        GetState,

        /// <summary>
        ///     Command to get the status of the video clip
        /// </summary>
        GetPlayerStatus,

        /// <summary>
        ///     Command to unload the video
        /// </summary>
        Unload
    }
}
