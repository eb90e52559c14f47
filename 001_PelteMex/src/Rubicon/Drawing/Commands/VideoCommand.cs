/*
 * Defines the video control messages sent to the renderer. VideoCommand carries the atom id, a
 * VideoCommandType discriminator and a settable Result for the reply. Each subclass fixes the type
 * in its base call and adds its own arguments. Most expect a bool result, while
 * GetPlayerStatusCommand expects a PlayerStatus.
 */
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class VideoCommand<TReturn> : IAtomRendererCommand<TReturn>
    {
        public string AtomId { get; }

        /// <summary>
        /// Result has a public setter so the receiving side can write the reply into the same
        /// command object; until then it holds default(TReturn).
        /// </summary>
        public TReturn Result { get; set; }

        public AtomCommandType Type => AtomCommandType.VideoCommand;

        public AtomVideoCommandType VideoCommandType { get; }

        public VideoCommand(string atomId, AtomVideoCommandType videoCommandType)
        {
            AtomId = atomId;
            VideoCommandType = videoCommandType;
        }
        /// <summary>
        /// Video commands name no affected atoms, even though each targets one atom by AtomId.
        /// </summary>
        public IReadOnlyCollection<string> GetAffectedAtomsIds() => Array.Empty<string>();
    }

    public class SetVolumeCommand : VideoCommand<bool>
    {
        public int Volume { get; }

        public SetVolumeCommand(string atomId, int volume) : base(atomId, AtomVideoCommandType.SetVolume)
        {
            Volume = volume;
        }
    }

    public class SetMutedCommand : VideoCommand<bool>
    {
        public bool Muted { get; }

        public SetMutedCommand(string atomId, bool muted) : base(atomId, AtomVideoCommandType.SetMuted)
        {
            Muted = muted;
        }
    }

    public class SetRepeatCommand : VideoCommand<bool>
    {
        public bool Repeat { get; }

        public SetRepeatCommand(string atomId, bool repeat) : base(atomId, AtomVideoCommandType.SetRepeat)
        {
            Repeat = repeat;
        }
    }

    public class SetPositionCommand : VideoCommand<bool>
    {
        /// <summary>
        /// Position is a long, matching PlayerStatus.Position and Duration.
        /// </summary>
        public long Position { get; }

        public SetPositionCommand(string atomId, long position) : base(atomId, AtomVideoCommandType.SetPosition)
        {
            Position = position;
        }
    }

    /// <summary>
    /// Carries the same two IRubiconCallback kinds, load and completion, that VideoRenderer places
    /// in its render data.
    /// </summary>
    public class RegisterVideoCallbacks : VideoCommand<bool>
    {
        public IRubiconCallback OnItemLoadedCallback { get; }

        public IRubiconCallback OnItemCompletedCallback { get; }

        public RegisterVideoCallbacks(string atomId, IRubiconCallback onItemLoadedCallback, IRubiconCallback onItemCompletedCallback) : base(atomId, AtomVideoCommandType.RegisterCallbacks)
        {
            OnItemLoadedCallback = onItemLoadedCallback;
            OnItemCompletedCallback = onItemCompletedCallback;
        }
    }

    public class PreloadVideoCommand : VideoCommand<bool>
    {
        public string MediaRecordName { get; }

        public bool Repeat { get; }

        public PreloadVideoCommand(string atomId, string mediaRecordName, bool repeat) : base(atomId, AtomVideoCommandType.Preload)
        {
            MediaRecordName = mediaRecordName;
            Repeat = repeat;
        }
    }

    /// <summary>
    /// Mutable status record whose properties are all settable, so the reply side can fill it in;
    /// Duration and Position are longs.
    /// </summary>
    public class PlayerStatus : IPlayerStatus
    {
        public PelteMex.AtlasCore.NetStandard.Media.PlayerState PlayerState { get; set; }

        public int Volume { get; set; }

        public long Duration { get; set; }

        public long Position { get; set; }

        public bool Muted { get; set; }

        public bool Repeat { get; set; }

        public string PlaybackUri { get; set; }
    }

    public class GetPlayerStatusCommand : VideoCommand<PlayerStatus>
    {
        public GetPlayerStatusCommand(string atomId) : base(atomId, AtomVideoCommandType.GetPlayerStatus) { }
    }
}
