/*
 * Wraps a PelteMex.Atom.Video screen object so script actions can create, read and drive a video
 * control. The wrapped Video is stored once in the constructor and also passed to the AtomRef
 * base. Every property and action then forwards to that same object. Instances come from two
 * places: CreateFromAtom, which converts an existing atom only when it really is a Video, and
 * NewVideoControl, which builds a new Video in the main window, places it and adds it to the
 * current page. Position and duration go through EngineFuncs.NsecToDouble and DoubleToNsec, so
 * scripts only see doubles.
 */
using System.Drawing;
using PelteMex.AseActionCommon;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseAtom;

[ActionAttr("this_DescriptionKey", ActionCategory.VideoControl)]
public class AtomVideoRef : AtomRef
{
    /// <summary>
    /// Holds the same Video reference that the constructor hands to the base, typed as Video so its
    /// members can be called without a cast.
    /// </summary>
    public PelteMex.Atom.Video _video;

    #region "Constructors"

    public AtomVideoRef(PelteMex.Atom.Video video)
        : base(video)
    {
        _video = video;
    }

    /// <summary>
    /// Returns null instead of throwing when the atom is not a Video, so callers must check the
    /// result before using it.
    /// </summary>
    public static AtomVideoRef CreateFromAtom(PelteMex.Atom.Atom atom)
    {
        PelteMex.Atom.Video video = atom as PelteMex.Atom.Video;
        if (video == null) return null;
        return new AtomVideoRef(video);
    }

    #endregion

    #region "Actions"
	[ActionAttr("NewVideoControl_DescriptionKey")]
    public static AtomVideoRef NewVideoControl(AtomContext context, [ActionParam("NewVideoControl_name_desc")] string name, [ActionParam("NewVideoControl_rect_desc")] AseRectangle rect)
    {
        var video = new PelteMex.Atom.Video(context.MainWindow);

        video.Name = name;
        // Adding .5 before the int cast rounds non-negative values to the nearest pixel: 10.4
        // gives 10 and 10.6 gives 11. The cast truncates toward zero, so -0.7 becomes -0.2 and
        // then 0.
        video.BoundingBox = new Rectangle((int)(rect.Xpos + .5), (int)(rect.Ypos + .5),
                                      (int)(rect.Width + .5), (int)(rect.Height + .5));
        // The Video is placed on the current page before it is wrapped, and the returned ref
        // points at that same placed object.
        AddAtomToCurrentPage(context, video);
        return new AtomVideoRef(video);
    }

    public bool RepeatVideo
    {
        [ActionAttr("GetRepeatVideo_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetRepeatVideo_object_desc")]
        get
        {
            return _video.RepeatVideo;
        }

        [ActionAttr("SetRepeatVideo_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "SetRepeatVideo_object_desc")]
        [param: ActionParam(ActionParamType.Bool, "SetRepeatVideo_value_desc")]
        set
        {
            _video.RepeatVideo = value;
        }
    }

    [ActionAttr("GetVideo_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "GetVideo_object_desc")]
    public string GetVideo()
    {
        return _video.FileId;
    }

    [ActionAttr("SetVideo2_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "SetVideo2_object_desc")]
    public void SetVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "SetVideo2_videoId_desc")] string videoId)
    {
        // This overload passes play as true, so setting a video through it always calls Play as
        // well.
        SetVideo(context, videoId, true);
    }

    [ActionAttr("SetVideo3_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "SetVideo3_object_desc")]
    public void SetVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "SetVideo3_videoId_desc")] string videoId, [ActionParam(ActionParamType.Bool, "SetVideo3_play_desc")] bool play)
    {
        // Play is reached only after FileId has been assigned, and only when play is true. With
        // play false the file is changed and nothing is started.
        _video.FileId = videoId;
        if (play) _video.Play();
    }

    [ActionAttr("GetVideoPreview_DescriptionKey", ActionFlags.PowerUser)]
    [ActionParam(ActionParamType.ScreenObject, "GetVideoPreview_object_desc")]
    public string GetVideoPreview()
    {
        return _video.PreviewFrameId;
    }

    [ActionAttr("SetVideoPreview2_DescriptionKey", ActionFlags.PowerUser)]
    [ActionParam(ActionParamType.ScreenObject, "SetVideoPreview2_object_desc")]
    public void SetVideoPreview(AtomContext context, [ActionParam(ActionParamType.Symbol, "SetVideoPreview2_pictureId_desc")] string imageId)
    {
        _video.PreviewFrameId = imageId;
    }

    public bool TouchVideo
    {
        [ActionAttr("GetTouchVideo_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetTouchVideo_object_desc")]
        get
        {
            return _video.TouchVideo;
        }

        [ActionAttr("SetTouchVideo_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "SetTouchVideo_object_desc")]
        [param: ActionParam(ActionParamType.Bool, "SetTouchVideo_value_desc")]
        set
        {
            _video.TouchVideo = value;
        }
    }

    public bool ShowVideoControls
    {
        [ActionAttr("GetShowVideoControls_DescriptionKey", ActionFlags.PowerUser)]
        [ActionParam(ActionParamType.ScreenObject, "GetShowVideoControls_object_desc")]
        get
        {
            return _video.ShowControls;
        }

        [ActionAttr("SetShowVideoControls_DescriptionKey", ActionFlags.PowerUser)]
        [ActionParam(ActionParamType.ScreenObject, "SetShowVideoControls_object_desc")]
        [param: ActionParam(ActionParamType.Bool, "SetShowVideoControls_value_desc")]
        set
        {
            _video.ShowControls = value;
            // Invalidate runs after ShowControls changes so the control is redrawn with the new
            // setting. The other setters here do not call it.
            _video.Invalidate();
        }
    }

    public double Volume
    {
        [ActionAttr("GetVolume_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetVolume_object_desc")]
        get
        {
            return _video.GetVolume();
        }

        [ActionAttr("SetVolume_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "SetVolume_object_desc")]
        [param: ActionParam("SetVolume_value_desc")]
        set
        {
            // The cast truncates toward zero, so setting 49.9 passes 49 to AudioVol. A later read
            // reports whatever GetVolume returns, not the double that was set.
            _video.AudioVol((int)value);
        }
    }

    public bool Mute
    {
        [ActionAttr("GetMute_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetMute_object_desc")]
        get
        {
            return _video.GetAudioMute();
        }

        [ActionAttr("SetMute_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "SetMute_object_desc")]
        [param: ActionParam(ActionParamType.Bool, "SetMute_value_desc")]
        set
        {
            _video.AudioMute(value);
        }
    }

    public double VideoPosition
    {
        [ActionAttr("GetVideoPosition_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetVideoPosition_object_desc")]
        get
        {
            // The getter converts with NsecToDouble and the setter with DoubleToNsec, so scripts
            // read and write the position in one unit.
            return EngineFuncs.NsecToDouble(_video.GetPosition());
        }

        [ActionAttr("SetVideoPosition_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "SetVideoPosition_object_desc")]
        [param: ActionParam("SetVideoPosition_value_desc")]
        set
        {
            _video.SetPosition(EngineFuncs.DoubleToNsec(value));
        }
    }

    public double VideoDuration
    {
        [ActionAttr("GetVideoDuration_DescriptionKey")]
        [ActionParam(ActionParamType.ScreenObject, "GetVideoDuration_object_desc")]
        get
        {
            // Read-only, with no setter; the duration comes from the loaded video.
            return EngineFuncs.NsecToDouble(_video.GetDuration());
        }
    }

    [ActionAttr("PlayVideo_DescriptionKey", ActionFlags.Rubicon)]
    [ActionParam(ActionParamType.ScreenObject, "PlayVideo_object_desc")]
    public void PlayVideo()
    {
        _video.Play();
    }

    [ActionAttr("PauseVideo_DescriptionKey", ActionFlags.Rubicon)]
    [ActionParam(ActionParamType.ScreenObject, "PauseVideo_object_desc")]
    public void PauseVideo()
    {
        _video.Pause();
    }

    [ActionAttr("StopVideo_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "StopVideo_object_desc")]
    public void StopVideo()
    {
        _video.Stop();
    }

    [ActionAttr("RestartVideo_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "RestartVideo_object_desc")]
    public void RestartVideo()
    {
        _video.Restart();
    }

    [ActionAttr("ToggleMute_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "ToggleMute_object_desc")]
    public void ToggleMute()
    {
        // Reads the current mute state and writes its opposite, so each call flips it once.
        bool mute = _video.GetAudioMute();
        _video.AudioMute(!mute);
    }

    [ActionAttr("ToggleRepeat_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "ToggleRepeat_object_desc")]
    public void ToggleRepeat()
    {
        // Flips the flag in place; calling this twice restores the original value.
        _video.RepeatVideo = !_video.RepeatVideo;
    }

    [ActionAttr("TogglePlayPause_DescriptionKey")]
    [ActionParam(ActionParamType.ScreenObject, "TogglePlayPause_object_desc")]
    public bool TogglePlayPause()
    {
        // Paused or Stopped leads to Play, and any other state leads to Pause. The returned bool
        // is whatever the chosen call reports.
        PlayerState state = _video.GetState();
        if (state == PlayerState.Paused || state == PlayerState.Stopped)
        {
            return _video.Play();
        }
        return _video.Pause();
    }
	    #endregion
}
