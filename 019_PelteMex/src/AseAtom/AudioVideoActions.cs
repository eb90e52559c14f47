/*
 * Script actions for sound and video: playing audio, recording named sounds into the project's
 * media manager, deleting and replaying those recordings, and opening video popups. Shorter
 * overloads fill in defaults and forward to fuller ones. The real work sits in the four-argument
 * PlaySound, the private RecordSound, and the MainWindow popup methods. RecordSound and
 * RecordingNameToRef build a recording's reference the same way: the audio file type's ref name, a
 * colon, then the recording name. Each change to media references is followed by CommitReferences.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using ProjectSys;

using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseAtom;

[ActionAttr(ActionCategory.Sound)]
public static class AudioVideoActions
{
    #region "Sound Actions"

    [ActionAttr("PlaySound1_DescriptionKey", ActionFlags.Rubicon)]
    public static void PlaySound(AtomContext context, [ActionParam(ActionParamType.AudioFile, "PlaySound1_soundId_desc")] string soundId)
    {
        // Calls the sound manager without wait or queue arguments and never starts a script wait,
        // unlike the overloads below.
        context.MainWindow.SoundManager.PlaySound(context.MainWindow.ProjectContext.MediaManager, soundId);
    }

    [ActionAttr("PlaySound2_DescriptionKey")]
    public static void PlaySound(AtomContext context, [ActionParam(ActionParamType.AudioFile, "PlaySound2_soundId_desc")] string soundId, [ActionParam(ActionParamType.Bool, "PlaySound2_wait_desc")] bool wait)
    {
        // Defaults queue to true, so sounds played through this overload are queued.
        PlaySound(context, soundId, wait, true);
    }
    
    [ActionAttr("PlaySound3_DescriptionKey")]
    public static void PlaySound(AtomContext context, [ActionParam(ActionParamType.AudioFile, "PlaySound3_soundId_desc")] string soundId, [ActionParam(ActionParamType.Bool, "PlaySound3_wait_desc")] bool wait, [ActionParam(ActionParamType.Bool, "PlaySound3_queue_desc")] bool queue)
    {
        // StartWait runs before playback, and EndWait is handed over as the completion callback
        // only when waiting. This pairs each StartWait with an EndWait run by the sound manager.
        // With wait false, null is passed and no wait is started.
        if (wait) context.StartWait();
        context.MainWindow.SoundManager.PlaySound(context.MainWindow.ProjectContext.MediaManager, soundId, queue, wait ? context.EndWait : null);
    }

    [ActionAttr("RecordSound1_DescriptionKey", ActionFlags.Rubicon)]
    public static async Task RecordSound(AtomContext context, [ActionParam("RecordSound_name_desc")] string name, [ActionParam("RecordSound_seconds_desc")] double seconds)
    {
        // With no position given, the dialog gets a (0,0) offset with Center justification on both
        // axes and keeps the stop button shown.
        await RecordSound(context.MainWindow, context.ThisObject, name, seconds, new Point(), HorizontalJust.Center, VerticalJust.Center, false);
    }

    [ActionAttr("RecordSound2_DescriptionKey")]
    public static async Task RecordSound(AtomContext context, [ActionParam("RecordSound_name_desc")] string name, [ActionParam("RecordSound_seconds_desc")] double seconds, [ActionParam("OpenPopup_xPos_desc")] int xPos, [ActionParam("OpenPopup_yPos_desc")] int yPos)
    {
        // xPos and yPos become the offset, with Left and Top justification; the stop button stays
        // shown.
        await RecordSound(context.MainWindow, context.ThisObject, name, seconds, new Point(xPos, yPos), HorizontalJust.Left, VerticalJust.Top, false);
    }
    
    [ActionAttr("RecordSound3_DescriptionKey")]
    public static async Task RecordSound(AtomContext context, [ActionParam("RecordSound_name_desc")] string name, [ActionParam("RecordSound_seconds_desc")] double seconds, [ActionParam("OpenPopup_xOffset_desc")] int xOffset, [ActionParam("OpenPopup_yOffset_desc")] int yOffset, [ActionParam(ActionParamType.Enum, "OpenPopup_hJust_desc")] HorizontalJust hJust, [ActionParam(ActionParamType.Enum, "OpenPopup_vJust_desc")] VerticalJust vJust)
    {
        await RecordSound(context.MainWindow, context.ThisObject, name, seconds, new Point(xOffset, yOffset), hJust, vJust, false);
    }    

    [ActionAttr("RecordSound4_DescriptionKey")]
    public static async Task RecordSound(AtomContext context, [ActionParam("RecordSound_name_desc")] string name, [ActionParam("RecordSound_seconds_desc")] double seconds, [ActionParam("OpenPopup_xOffset_desc")] int xOffset, [ActionParam("OpenPopup_yOffset_desc")] int yOffset, [ActionParam(ActionParamType.Enum, "OpenPopup_hJust_desc")] HorizontalJust hJust, [ActionParam(ActionParamType.Enum, "OpenPopup_vJust_desc")] VerticalJust vJust, [ActionParam("RecordSound_HideStopButton")] bool hideStopButton)
    {
        // The only public overload that lets the caller hide the stop button. Like the others, it
        // ignores the private method's bool result.
        await RecordSound(context.MainWindow, context.ThisObject, name, seconds, new Point(xOffset, yOffset), hJust, vJust, hideStopButton);
    }

    /// <summary>
    /// Returns false for a non-positive duration, a dialog that did not return Ok, an empty or null
    /// buffer, or a failed AddReference. Returns true only after the new reference is committed.
    /// </summary>
    private static async Task<bool> RecordSound(MainWindow mainWindow, AtomRef target, string name, double seconds, Point offset, HorizontalJust horizontalJust, VerticalJust verticalJust, bool hideStopButton)
    {
        if (seconds <= 0) return false;

        // The using block disposes the dialog on every path, including the early false returns
        // inside it.
        using (var dlg = mainWindow.AppMngr.GetSystemDialog<IRecordSoundDialog>(mainWindow))
        {
            // The dialog is initialized with the duration and stop-button choice before it is
            // shown.
            dlg.InitializeDialog(seconds, hideStopButton);

            // The dialog is anchored to the target's atom, using the given offset and
            // justification.
            var result = await dlg.ShowDialog(target._atom, offset, horizontalJust, verticalJust);

            byte[] buffer = dlg.AudioBuffer;
            // A cancelled dialog or an empty recording leaves the media manager untouched.
            if (result != DialogReturn.Ok || buffer == null || buffer.Length == 0)
            {
                return false;
            }

            var mediaManager = mainWindow.ProjectContext.MediaManager;

            string refName;
            // For a name such as greeting, this is the audio ref name followed by ":greeting". It
            // is the same form RecordingNameToRef builds, so recordings made here can be played
            // back by name.
            string recordingRef = mediaManager.FileTypeToRefName(FileType.Audio) + ":" + name;
            var mediaRec = mediaManager.GetRecordByRefName(recordingRef, out refName);
            if (mediaRec != null)
            {
                // they are overwriting an existing recording, so delete the old one first...
                mediaRec.ClearAllReferences();
                // Committing the cleared references here, before the new data link is created,
                // applies the removal as its own step.
                mediaManager.CommitReferences();
            }

            // recordingRef is replaced by the link returned for the embedded buffer, and that link
            // is what gets registered next.
            recordingRef = mediaManager.CreateEmbeddedDataLink(buffer, name, FileType.Audio);
            // If the reference cannot be added, the method returns false without a second commit.
            if (!mediaManager.AddReference(recordingRef, "■REC"))
            {
                return false;
            }
            mediaManager.CommitReferences();
        }

        return true;
    }

    [ActionAttr("DeleteRecording1_DescriptionKey")]
    public static void DeleteRecording(AtomContext context, [ActionParam("DeleteRecording1_name_desc")] string name)
    {
        var mediaManager = context.MainWindow.ProjectContext.MediaManager;

        // GetRecords takes the audio ref name and the recording name separately and may return
        // several records. Every one of them is cleared, and there is a single commit at the end.
        IList<MediaDataRecord> recs = mediaManager.GetRecords(mediaManager.FileTypeToRefName(FileType.Audio), name);
        // A null result returns without committing; an empty list still reaches CommitReferences.
        if (recs == null) return;

        foreach (var rec in recs)
        {
            rec.ClearAllReferences();
        }
        mediaManager.CommitReferences();
    }

    [ActionAttr("PlayRecording1_DescriptionKey", ActionFlags.Rubicon)]
    public static void PlayRecording(AtomContext context, [ActionParam(ActionParamType.Recording, "Recording_name_desc")] string name)
    {
        // The recording name is turned into the same reference form used when saving, then played
        // like any other sound.
        PlaySound(context, RecordingNameToRef(context, name));
    }

    [ActionAttr("PlayRecording2_DescriptionKey")]
    public static void PlayRecording(AtomContext context, [ActionParam(ActionParamType.Recording, "Recording_name_desc")] string name, [ActionParam(ActionParamType.Bool, "PlaySound2_wait_desc")] bool wait)
    {
        PlaySound(context, RecordingNameToRef(context, name), wait);
    }
    
    [ActionAttr("PlayRecording3_DescriptionKey")]
    public static void PlayRecording(AtomContext context, [ActionParam(ActionParamType.Recording, "Recording_name_desc")] string name, [ActionParam(ActionParamType.Bool, "PlaySound3_wait_desc")] bool wait, [ActionParam(ActionParamType.Bool, "PlaySound3_queue_desc")] bool queue)
    {
        PlaySound(context, RecordingNameToRef(context, name), wait, queue);
    }

    private static string RecordingNameToRef(AtomContext context, string name)
    {
        // For the name take1, this gives the audio ref name followed by ":take1".
        return context.MainWindow.ProjectContext.MediaManager.FileTypeToRefName(FileType.Audio) + ":" + name;
    }
    #endregion

    #region "Video Actions"
    [ActionAttr("OpenVideoPlayer_DescriptionKey", ActionFlags.Rubicon, ActionCategory.VideoControl)]
    public static void OpenVideoPlayer(AtomContext context, [ActionParam(ActionParamType.VideoFile, "OpenVideoPlayer_videoId_desc")] string videoId)
    {
        // Uses MainWindow.OpenVideoPopup, a different call from the PopupVideo overloads below.
        context.MainWindow.OpenVideoPopup(videoId);
    }

    [ActionAttr("PopupVideo1_DescriptionKey", ActionFlags.Default | ActionFlags.Rubicon, ActionCategory.VideoControl)]
    public static void PopupVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "PopupVideo1_videoId_desc")] string videoId)
    {
        // Passes -1 as the margin and the page's default overlay color, the values used when the
        // script gives neither.
        context.MainWindow.PopupVideo(videoId, -1, PelteMex.Atom.Page.DefaultPopupOverlayColor);
    }

    [ActionAttr("PopupVideo2_DescriptionKey", ActionFlags.Rubicon, ActionCategory.VideoControl)]
    public static void PopupVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "PopupVideo2_videoId_desc")] string videoId, [ActionParam("PopupVideo2_margin_desc")] int margin)
    {
        context.MainWindow.PopupVideo(videoId, margin, PelteMex.Atom.Page.DefaultPopupOverlayColor);
    }

    [ActionAttr("PopupVideo3_DescriptionKey", ActionFlags.PowerUser, ActionCategory.VideoControl)]
    public static void PopupVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "PopupVideo2_videoId_desc")] string videoId, [ActionParam("PopupVideo2_margin_desc")] int margin, [ActionParam(ActionParamType.Color, "PopupVideo_overlayColor_desc")] AseColor overlayColor)
    {
        // Passes the color held inside the AseColor wrapper.
        context.MainWindow.PopupVideo(videoId, margin, overlayColor._color);
    }

    [ActionAttr("PopupVideo5_DescriptionKey", ActionCategory.VideoControl)]
    public static void PopupVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "PopupVideo2_videoId_desc")] string videoId, [ActionParam("PopupVideo5_xPos_desc")] int xPos, [ActionParam("PopupVideo5_yPos_desc")] int yPos, [ActionParam("PopupVideo5_width_desc")] int width, [ActionParam("PopupVideo5_height_desc")] int height)
    {
        // Builds the rectangle straight from the integer arguments, with no rounding step like the
        // one NewVideoControl uses.
        context.MainWindow.PopupVideo(videoId, new Rectangle(xPos, yPos, width, height), PelteMex.Atom.Page.DefaultPopupOverlayColor);
    }

    [ActionAttr("PopupVideo6_DescriptionKey", ActionFlags.PowerUser, ActionCategory.VideoControl)]
    public static void PopupVideo(AtomContext context, [ActionParam(ActionParamType.VideoFile, "PopupVideo2_videoId_desc")] string videoId, [ActionParam("PopupVideo5_xPos_desc")] int xPos, [ActionParam("PopupVideo5_yPos_desc")] int yPos, [ActionParam("PopupVideo5_width_desc")] int width, [ActionParam("PopupVideo5_height_desc")] int height, [ActionParam(ActionParamType.Color, "PopupVideo_overlayColor_desc")] AseColor overlayColor)
    {
        context.MainWindow.PopupVideo(videoId, new Rectangle(xPos, yPos, width, height), overlayColor._color);
    }
    #endregion
}
