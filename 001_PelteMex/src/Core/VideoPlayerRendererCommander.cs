/*
 * Controls an atom's video player by turning each call into a command tagged with the owner atom's
 * UniqueId. Each command is sent synchronously through the host's AtomCommandService, and the
 * reply is returned. Almost every member catches any failure and returns a fixed default instead,
 * so callers see false, 0, 100 for volume or Stopped rather than an exception. CurrentUri is the
 * only playback state kept here: Preload and OnItemLoaded set it, and OnItemLoaded and
 * OnItemCompleted raise the matching events with it.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Core
{
    /// <summary>
    /// The VideoPlayerCommnander is a class for handling real-time commands and events for video and audio;
    /// it essnentially helps AtomButton and other Atoms with real-time commands and events from the main window
    /// </summary>
    public class VideoPlayerRendererCommander : IVideoPlayerCommander
    {
        #region events
        /// <summary>
        /// OnItemLoaded and OnItemCompleted raise these, passing CurrentUri as the argument.
        /// </summary>
        public event MediaPlayerEventHandler ItemLoaded;
        public event MediaPlayerEventHandler ItemCompleted;


        #endregion

        #region IVideoPlayerCommander members
        public MainWindowHost WndHost { get; }

        public Atom.Atom AtomOwner { get; }

        public string CurrentUri { get; private set; }

        /// <summary>
        /// This is always false and LastErrorCode is always 0. LastErrorMsg is never assigned, so
        /// it stays null.
        /// </summary>
        public bool AudioOnly { get { return false; } }

        public string LastErrorMsg { get; } //not supported by Video rendering player 

        public int LastErrorCode { get { return 0; } }//not supported by Video rendering player 

        /// <summary>
        /// The value is only stored; no command is sent when it changes.
        /// </summary>
        public bool VideoVisible { get; set; }//not supported by Video rendering player 

        public bool Repeat
        {
            get
            {
                // Each query follows this pattern: build a command, send it synchronously, and on
                // any exception return a default.
                try
                {
                    var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetRepeat);
                    return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
                }
                catch
                {
                    return false;
                }
            }
            // Unlike the getter, this does not catch a failure while sending, so it reaches the
            // caller.
            set
            {
                var cmd = new SetRepeatCommand(AtomOwner.UniqueId, value);
                WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
        }

        /// <summary>
        /// This is read-only; muting is changed through AudioMute.
        /// </summary>
        public bool Muted
        {
            get
            {
                try
                {
                    var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.GetMuted);
                    return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool AudioMute(bool bMute)
        {
            try
            {
                var cmd = new SetMutedCommand(AtomOwner.UniqueId, bMute);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool AudioVol(int vol)
        {
            try
            {
                var cmd = new SetVolumeCommand(AtomOwner.UniqueId, vol);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public int GetVolume()
        {
            try
            {
                var cmd = new VideoCommand<int>(AtomOwner.UniqueId, AtomVideoCommandType.GetVolume);
                return WndHost.AtomCommandService.SendCommandSync<int>(cmd);
            }
            catch
            {
                // A failed query reports 100 as the volume, the same default GetPlayerStatus uses.
                return 100;
            }
        }

        public bool Play()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Play);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool Pause()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Pause);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Stop);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public long GetPosition()
        {
            try
            {
                var cmd = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetPosition);
                return WndHost.AtomCommandService.SendCommandSync<long>(cmd);
            }
            catch
            {
                // Position and duration both fall back to 0 on failure.
                return 0;
            }
        }

        public long GetDuration()
        {
            try
            {
                var cmd = new VideoCommand<long>(AtomOwner.UniqueId, AtomVideoCommandType.GetDuration);
                return WndHost.AtomCommandService.SendCommandSync<long>(cmd);
            }
            catch
            {
                return 0;
            }
        }

        public bool SetPosition(long pos)
        {
            try
            {
                var cmd = new SetPositionCommand(AtomOwner.UniqueId, pos);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool VolumeUp()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeUp);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool VolumeDown()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.VolumeDown);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool JumpForward()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpForward);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool JumpReverse()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.JumpReverse);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }

        public bool Restart()
        {
            // The && short-circuits: if Stop returns false, Play is never sent and the result is
            // false.
            return Stop() && Play();
        }

        public PlayerState GetState()
        {
            try
            {
                var cmd = new VideoCommand<PlayerState>(AtomOwner.UniqueId, AtomVideoCommandType.GetState);
                return WndHost.AtomCommandService.SendCommandSync<PlayerState>(cmd);
            }
            catch
            {
                // A failed state query reports Stopped.
                return PlayerState.Stopped;
            }
        }

        public IPlayerStatus GetPlayerStatus()
        {
            try
            {
                var cmd = new VideoCommand<PlayerStatus>(AtomOwner.UniqueId, AtomVideoCommandType.GetPlayerStatus);
                return WndHost.AtomCommandService.SendCommandSync<PlayerStatus>(cmd);
            }
            catch
            {
                // The fallback status uses the same defaults as the single getters: Stopped,
                // volume 100, not muted, zero duration and position, an empty URI and no repeat.
                return new PlayerStatus
                {
                    PlayerState = PlayerState.Stopped,
                    Volume = 100,
                    Muted = false,
                    Duration = 0,
                    PlaybackUri = string.Empty,
                    Position = 0,
                    Repeat = false
                };
            }
        }

        public bool Preload(string MediaFileUri, bool repeat)
        {
            try
            {
                // The repeat flag travels inside the preload command itself.
                var cmd = new PreloadVideoCommand(AtomOwner.UniqueId, MediaFileUri, repeat);
                bool success = WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
                // A false reply clears CurrentUri to empty, while a thrown failure leaves it as it
                // was.
                if (success)
                {
                    CurrentUri = MediaFileUri;
                    return true;
                }

                this.CurrentUri = string.Empty;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool Unload()
        {
            try
            {
                var cmd = new VideoCommand<bool>(AtomOwner.UniqueId, AtomVideoCommandType.Unload);
                return WndHost.AtomCommandService.SendCommandSync<bool>(cmd);
            }
            catch
            {
                return false;
            }
        }
        #endregion
        public VideoPlayerRendererCommander(IMainWindowHost wndHost, Atom.Atom atomOwner)
        {
           // The as cast gives null for any other IMainWindowHost. Each send then throws, and the
           // catch blocks turn that into defaults everywhere except the Repeat setter.
           this.WndHost = wndHost as MainWindowHost;
            this.AtomOwner = atomOwner;
        }

        public void OnItemLoaded(string eventArgs)
        {
            // CurrentUri is updated before ItemLoaded is raised, so handlers that read it see the
            // new URI.
            this.CurrentUri = eventArgs;
            ItemLoaded?.Invoke(this, this.CurrentUri);
        }

        public void OnItemCompleted(string eventArgs)
        {

            // CurrentUri is left unchanged here, so the event reports whatever it currently holds.
            ItemCompleted?.Invoke(this, this.CurrentUri);
        }
    }
}
