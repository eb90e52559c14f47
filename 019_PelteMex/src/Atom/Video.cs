/*
 * A page atom that shows an embedded video. It keeps a media file id, the filename resolved from
 * that id, and a preview frame id, and it builds the preview image lazily. The playback methods
 * forward to a player that CreateMediaPlayer attaches. Until that player exists and has a URI
 * loaded, most of them return false, 0 or None. After each state change the optional on-screen
 * controls are refreshed. Load and Save round-trip the settings as child elements that carry a
 * value attribute, and print mode creates neither player nor controls.
 */
using AtlasCore.Base.RubiconRefactorInterfaces;
using ProjectSys;

namespace PelteMex.Atom
{
    using PelteMex.AtlasCore.NetStandard.Media;
    using PelteMex.Atom.Render;
    using PelteMex.LWData;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// A sealed atom; CanAddChild refuses every child, so a video is always a leaf on its page.
    /// </summary>
    public sealed class Video : AtomOpen
    {
        /// <summary>
        /// Element name used by Save and returned by XmlNode_ObjectProp, so loading and saving
        /// agree on the tag.
        /// </summary>
        public static string XmlNode_Object = "video";

        /// <summary>
        /// Written as the version attribute by Save; Load does not read it back.
        /// </summary>
        private readonly string _currentVersion = "1.0";
        /// <summary>
        /// Cache filled on first read of PreviewImage; cleared and disposed when PreviewFrameId
        /// changes or the atom is disposed.
        /// </summary>
        private AtomImage _previewImage;
        /// <summary>
        /// Null until CreateMediaPlayer runs and always null in print mode, which is why every
        /// player call is null-guarded.
        /// </summary>
        private IVideoPlayerCommander _mediaPlayer;
        /// <summary>
        /// Null in print mode, so every use goes through the null-conditional operator.
        /// </summary>
        private VideoPlayerControls _controls;
        private string _fileId;
        private string _previewFrameId;
        private string _filename;
        /// <summary>
        /// Remembers across a disable whether playback was running, so OnEnabled can resume only
        /// videos that were actually playing.
        /// </summary>
        private bool _wasPlaying;
        private bool _repeatVideo;
        /// <summary>
        /// Backing field for ShowControls; Load writes it directly so reading a file does not
        /// trigger the setter's show and update calls.
        /// </summary>
        private bool _bShowControls;
        private bool _disposed;

        public event MediaPlayerEventHandler ItemCompleted;

        public IVideoPlayerCommander MediaPlayer
        {
            get { return _mediaPlayer; }
        }

        public string FileId
        {
            get { return _fileId; }
            // Resolving the filename at once keeps _filename in step with the id, and it needs
            // MainWindow.MediaManager to be available when the property is assigned.
            set
            {
                _fileId = value;
                _filename = _mainWindow.MediaManager.GetEmbeddedFileName(_fileId);
            }
        }

        public override AtomImage BackgroundAtomImage
        {
            get { return PreviewImage; }
        }

        /// <summary>
        /// Outside Use mode, while printing, or with a blank preview id, the placeholder resource
        /// image is used; otherwise the frame is loaded through the media manager. Once cached it
        /// is not rebuilt on a mode change, only after PreviewFrameId is set again.
        /// </summary>
        public AtomImage PreviewImage
        {
            get
            {
                if (_previewImage == null)
                {
                    if (MainWindow.Mode != ApplicationMode.Use || MainWindow.IsPrint || String.IsNullOrWhiteSpace(_previewFrameId))
                    {
                        _previewImage = new AtomImage();
                        _previewImage.SetSymbolRef(AtomImageType.Normal, new LWData.SymbolReference(ImageFactory.LoadFromResource("PreviewImage")));
                    }
                    else
                    {
                        _previewImage = new AtomImage(PreviewFrameId, MainWindow.MediaManager);
                    }
                }
                return _previewImage;
            }
        }

        public string PreviewFrameId
        {
            get { return _previewFrameId; }
            // Disposing and nulling the cache makes the next PreviewImage read build the image
            // again, and Invalidate schedules the redraw that performs that read.
            set
            {
                _previewFrameId = value;
                
                if (_previewImage != null)
                    _previewImage.Dispose();
                
                _previewImage = null;
                
                Invalidate();
            }
        }

        public string Filename
        {
            get { return _filename; }
        }

        /// <summary>
        /// Returns an empty string when no filename is known; MaybeLoadFile treats that as a
        /// request to unload. Otherwise it returns the media service URI that is compared against
        /// the player's CurrentUri.
        /// </summary>
        public string MediaFileUri
        {
            get
            {
                if (String.IsNullOrEmpty(_filename))
                {
                    // allow empty filename since we relay on FileId usage
                    return String.Empty;
                }
                return AppMngr.MediaServiceManager.BuildUri(_filename);
            }
        }

        public bool TouchVideo { get; set; }

        public bool RepeatVideo 
        { 
            get { return _repeatVideo; }
            // The value is always stored, but it is pushed to the player only in Use mode and only
            // if a player exists; CreateMediaPlayer copies the stored value when it creates one.
            set 
            { 
                _repeatVideo = value;
                if (MainWindow.Mode == ApplicationMode.Use)
                {
                    if (_mediaPlayer != null)
                    {
                        _mediaPlayer.Repeat = value;
                    }
                }
                Invalidate();
            }
        }
        public bool PlayOnLoad { get; set; }
        /// <summary>
        /// Reports false rather than throwing when no player has been created.
        /// </summary>
        public bool Muted { get { return _mediaPlayer == null ? false : _mediaPlayer.Muted; } }

        public string Current
        {
            get { return _mediaPlayer == null ? null : _mediaPlayer.CurrentUri; }
        }
        public bool ShowControls
        {
            get { return _bShowControls; }
            // In Use mode, ShowVideoControls(true) then shows or hides the controls according to
            // the value just stored, since it checks ShowControls again.
            set
            {
                _bShowControls = value;
                if (MainWindow.Mode == ApplicationMode.Use)
                {
                    ShowVideoControls(true);
                }
                UpdateVideoPlayerControls();
            }
        }

        /// <summary>
        /// Yields the editable properties in a fixed order; Scannable and PreviewFrameId are added
        /// only for power users.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
            yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
            yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
            }
            yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
            yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
            yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
            yield return new AtomPropertyDef("FileId", AtomPropertyType.Video);
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("PreviewFrameId", AtomPropertyType.VideoPreview);
            }
            yield return new AtomPropertyDef("TouchVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("RepeatVideo", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("ShowControls", AtomPropertyType.Generic);
            yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
            yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);
        }

        /// <summary>
        /// The atom is selectable, editable, movable, sizable and saveable from the start; the
        /// controls are skipped in print mode.
        /// </summary>
        public Video(MainWindow mainWindow)
            : base(mainWindow)
        {
            Capabilities = (Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable);
            _controls = MainWindow.IsPrint ? null : new VideoPlayerControls(this);
            PlayOnLoad = false;
        }

        /// <summary>
        /// Chaining to the other constructor first means _controls exists before Load runs the
        /// property setters.
        /// </summary>
        public Video(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : this(mainWindow)
        {
            Load(node, bDisplay);
        }

        /// <summary>
        /// Required before any playback works. In print mode it returns without a player, so every
        /// later playback call falls into its null guard.
        /// </summary>
        public void CreateMediaPlayer()
        {
            if (MainWindow.IsPrint)
            {
                return;
            }
            _mediaPlayer = MediaPlayerFactory.Create(MainWindowHost, this);
            _mediaPlayer.ItemLoaded += _mediaPlayer_ItemLoaded;
            _mediaPlayer.ItemCompleted += _mediaPlayer_ItemCompleted;
            _mediaPlayer.Repeat = RepeatVideo;
        }

        /// <summary>
        /// Plays the current URI; with no player, in print mode, or with an empty URI this returns
        /// false or the result of unloading.
        /// </summary>
        public bool Play()
        {
            return MaybeLoadFile(MediaFileUri, true);
        }

        /// <summary>
        /// Guard shared by the transport methods: no player, or no URI loaded, means there is
        /// nothing to act on. A successful stop also rewinds to 0, so Stop works as
        /// stop-and-rewind.
        /// </summary>
        public bool Stop()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.Stop())
            {
                _mediaPlayer.SetPosition(0);
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        public bool Pause()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.Pause())
            {
                Invalidate();
                UpdateVideoPlayerControls();
                return true;
            }
            UpdateVideoPlayerControls();
            return false;
        }

        /// <summary>
        /// Unlike Stop and Pause, the jump methods do not invalidate or refresh the controls.
        /// </summary>
        public bool JumpForward()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if  (_mediaPlayer.JumpForward())
                return true;

            return false;
        }

        public bool JumpReverse()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            if (_mediaPlayer.JumpReverse())
                return true;

            return false;
        }

        /// <summary>
        /// Returns 0 when nothing is loaded, which callers cannot tell apart from a real position
        /// of 0.
        /// </summary>
        public long GetPosition()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return 0;

            return _mediaPlayer.GetPosition();
        }

        public long GetDuration()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return 0;

            return _mediaPlayer.GetDuration();
        }

        public bool SetPosition(long pos)
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            return _mediaPlayer.SetPosition(pos);
        }

        /// <summary>
        /// The controls are refreshed before the restart call, so they show the state from before
        /// the restart.
        /// </summary>
        public bool Restart()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return false;

            UpdateVideoPlayerControls();

            return _mediaPlayer.Restart();
        }

        public PlayerState GetState()
        {
            if (string.IsNullOrWhiteSpace(_mediaPlayer?.CurrentUri))
                return PlayerState.None;

            return _mediaPlayer.GetState();
        }

        /// <summary>
        /// Null when no player has been created.
        /// </summary>
        public IPlayerStatus GetPlayerStatus()
        {
            return _mediaPlayer?.GetPlayerStatus();
        }

        /// <summary>
        /// The volume methods return false with no player, but they refresh the controls in every
        /// case.
        /// </summary>
        public bool AudioMute(bool bMute)
        {
            bool result = _mediaPlayer?.AudioMute(bMute) ?? false;
            UpdateVideoPlayerControls();
            return result;
        }

        public bool GetAudioMute()
        {
            return _mediaPlayer?.Muted ?? false;
        }

        public bool VolumeUp()
        {
            bool result = _mediaPlayer?.VolumeUp() ?? false;
            UpdateVideoPlayerControls();
            return result;
        }

        public bool VolumeDown()
        {
            bool result = _mediaPlayer?.VolumeDown() ?? false;
            UpdateVideoPlayerControls();
            return result;
        }

        public bool AudioVol(int vol)
        {
            bool result = _mediaPlayer?.AudioVol(vol) ?? false;
            UpdateVideoPlayerControls();
            return result;
        }

        public int GetVolume()
        {
            return _mediaPlayer?.GetVolume() ?? 0;
        }

        /// <summary>
        /// Print mode and a missing player both return false. A blank URI unloads the player. If
        /// the URI equals the one already loaded, the player is only told to play or stop, and the
        /// controls are told too when they are shown. Otherwise the file is preloaded with the
        /// repeat flag and then, if requested, played.
        /// </summary>
        private bool MaybeLoadFile(string mediaFileId, bool play)
        {
            if (MainWindow.IsPrint)
            {
                return false;
            }
            if (_mediaPlayer == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(mediaFileId))
            {
                return _mediaPlayer.Unload();
            }
            // String.Compare with default rules; an equal loaded URI avoids a second Preload of
            // the same media.
            if (!string.IsNullOrWhiteSpace(_mediaPlayer.CurrentUri) && String.Compare(_mediaPlayer.CurrentUri, mediaFileId) == 0)
            {
                if (play)
                {
                    if (_bShowControls)
                    {
                        _controls?.OnExternalPlay();
                    }
                    return _mediaPlayer.Play();
                }
                else
                {
                    if (_bShowControls)
                    {
                        _controls?.OnExternalStop();
                    }
                    return _mediaPlayer.Stop();
                }
            }
            // A failed preload returns false before any play attempt.
            if (!_mediaPlayer.Preload(mediaFileId, RepeatVideo))
            {
                return false;
            }
            // With play false this returns true once the preload succeeded; with play true the
            // result is the player's Play result.
            return !play || _mediaPlayer.Play();
        }

        private void _mediaPlayer_ItemLoaded(IVideoPlayerCommander player, string mediaFileId)
        {
            UpdateVideoPlayerControls();
        }

        /// <summary>
        /// Subscribers are told first; after that, a non-repeating video is stopped and rewound to
        /// the start through Stop.
        /// </summary>
        private void _mediaPlayer_ItemCompleted(IVideoPlayerCommander player, string mediaFileId)
        {
            if (ItemCompleted != null)
            {
                ItemCompleted(player, mediaFileId);
            }

            if (RepeatVideo == false)
            {
                Stop();
            }
        }

        public override string FriendlyObjectName
        {
            get
            {
                return "Video";
            }
        }
        public override string XmlNode_ObjectProp
        {
            get
            {
                return (XmlNode_Object);
            }
        }

        public override ScriptEventType SupportedEventTypes
        {
            get { return base.SupportedEventTypes | ScriptEventType.Selected; }
        }

        public override ScriptEventType DefaultEventType
        {
            get { return ScriptEventType.Selected; }
        }

        protected override bool CanAddChild(Atom child, Type type)
        {
            return false; // Video can't have children!
        }

        /// <summary>
        /// Changing the capability is followed by NotifyScanChange, so scanning picks up the new
        /// selectability.
        /// </summary>
        public override bool Selectable
        {
            get
            {
                return HasCapability(Capability.Selectable);
            }
            set
            {
                if (value == true)
                    AddCapabilities(Capability.Selectable);
                else
                    RemoveCapabilities(Capability.Selectable);

                NotifyScanChange();
            }
        }

        /// <summary>
        /// Only activation in Use mode shows the controls; deactivation leaves them as they are.
        /// </summary>
        public override void OnActivate(bool bActivate)
        {
            if (bActivate == true && MainWindow.Mode == ApplicationMode.Use)
            {
                ShowVideoControls(true);
            }
        }

        /// <summary>
        /// Acts only in Use mode. Disabling records whether the state was Running and pauses unless
        /// it is already Stopped. Enabling plays again only if that flag is set, so a video that
        /// was paused before being disabled stays paused.
        /// </summary>
        protected override void OnEnabled(bool enabled)
        {
            if (MainWindow.Mode != ApplicationMode.Use)
            {
                return;
            }
            if (enabled)
            {
                if (_wasPlaying)
                {
                    Play();
                }
            }
            else
            {
                PlayerState state = GetState();
                if (state == PlayerState.Running)
                {
                    _wasPlaying = true;
                } else {
                    _wasPlaying = false;
                }
                if (state != PlayerState.Stopped)
                {
                    Pause();
                }
            }
        }

        /// <summary>
        /// Every mode change stops and rewinds playback, and the controls are shown only when
        /// entering Use mode.
        /// </summary>
        public override void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
        {
            Stop();
            ShowVideoControls(newMode == ApplicationMode.Use);
        }

        /// <summary>
        /// Controls appear only when both the caller asks and ShowControls is set; every other
        /// combination hides them.
        /// </summary>
        private void ShowVideoControls(bool bShow)
        {
            if (bShow && ShowControls)
            {
                _controls?.ShowControls();
            }
            else
            {
                _controls?.HideControls();
            }
        }

        private void UpdateVideoPlayerControls()
        {
            _controls?.UpdateUiStatus();
        }

        /// <summary>
        /// Outside design mode a touch video shows a hand cursor; in all other cases the cursor
        /// passed in is left unchanged.
        /// </summary>
        public override void ClientCursor(System.Drawing.Point p, bool bInDesignMode, ref PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.AtomCursor cursor, ref bool bInEditableArea)
        {
            if (!bInDesignMode && TouchVideo)
            {
                cursor = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand;
            }
        }

        /// <summary>
        /// Increment reference counters on resources used by the object.
        /// </summary>
        /// <param name="context">A context object containing resources required for the increment operation.</param>
        public override void IncrementReferences(MpsContext context)
        {
            // Base references are counted first, then the file id and the preview id are each
            // registered under the same reference path when they are not empty.
            base.IncrementReferences(context);

            if (!string.IsNullOrEmpty(_fileId))
            {
                context.MediaManager.AddReference(_fileId, GetRefPath());
            }
            if (!string.IsNullOrEmpty(_previewFrameId))
            {
                context.MediaManager.AddReference(_previewFrameId, GetRefPath());
            }
        }

        /// <summary>
        /// Child element names are matched case-insensitively, and unknown elements are skipped.
        /// GetAttribute returns an empty string when the value attribute is missing, and
        /// XmlConvert.ToBoolean throws a FormatException on that or on any text other than true,
        /// false, 1 or 0.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            XPathNodeIterator _it = node.SelectChildren(XPathNodeType.Element);

            while (_it.MoveNext())
            {
                if (String.Equals(_it.Current.Name, "fileName", StringComparison.OrdinalIgnoreCase))
                {
                    this.FileId = _it.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                else if (String.Equals(_it.Current.Name, "previewId", StringComparison.OrdinalIgnoreCase))
                {
                    this.PreviewFrameId = _it.Current.GetAttribute(XmlAttr_Value, string.Empty);
                }
                else if (String.Equals(_it.Current.Name, "touchControl", StringComparison.OrdinalIgnoreCase))
                {
                    this.TouchVideo = XmlConvert.ToBoolean(_it.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Equals(_it.Current.Name, "repeatVideo", StringComparison.OrdinalIgnoreCase))
                {
                    this.RepeatVideo = XmlConvert.ToBoolean(_it.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Equals(_it.Current.Name, "selectable", StringComparison.OrdinalIgnoreCase))
                {
                    this.Selectable = XmlConvert.ToBoolean(_it.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Equals(_it.Current.Name, "ShowControls", StringComparison.OrdinalIgnoreCase))
                {
                    _bShowControls = XmlConvert.ToBoolean(_it.Current.GetAttribute(XmlAttr_Value, string.Empty));
                }
                else if (String.Equals(_it.Current.Name, AtomClosed.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                {
                    // A nested closed-atom element is converted into this open atom's content.
                    this.LoadAtomClosedToAtomOpen(_it.Current, bDisplay);
                }
                else if (String.Equals(_it.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    // The base atom's own property element is handed to the base loader.
                    base.Load(_it.Current, bDisplay);
                }
            }
            return (true);
        }

        /// <summary>
        /// Writes the video element with its version and name, one value element per setting, then
        /// the base properties nested inside the same element, so Load finds every part as a child.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);

            writer.WriteAttributeString(XmlNode_Name, this.Name);
            WriteXmlValue(writer, "fileName", _fileId);
            WriteXmlValue(writer, "previewId", _previewFrameId);

            WriteXmlValue(writer, "touchControl", XmlConvert.ToString(TouchVideo));
            WriteXmlValue(writer, "repeatVideo", XmlConvert.ToString(RepeatVideo));
            WriteXmlValue(writer, "selectable", XmlConvert.ToString(Selectable));
            WriteXmlValue(writer, "ShowControls", XmlConvert.ToString(ShowControls));

            base.Save(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Touch toggles playback: any state other than Running, including Paused, Stopped and
        /// None, leads to Play; Running leads to Pause.
        /// </summary>
        public override void OnMouseUp(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
        {
            if (!TouchVideo)
                return;

            if (GetState() != PlayerState.Running)
                Play();
            else Pause();
        }

        /// <summary>
        /// Only data carrying a video is accepted, and only as a copy.
        /// </summary>
        public override void OnDragEnter(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            if (e.Data.HasVideo())
                e.Effect = PelteMex.AtlasCore.Base.Input.DragDropEffects.Copy;
            else
                e.Effect = PelteMex.AtlasCore.Base.Input.DragDropEffects.None;
        }

        /// <summary>
        /// Needs the owning page to bracket the change as an undoable edit; without a page the drop
        /// is ignored. The filename and the new embedded link id are set directly, so the FileId
        /// setter is not run and the preview image is left unchanged.
        /// </summary>
        public override void OnDragDrop(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            Page pg = PageOf();
            if (pg == null) return;

            MainWindowHost.OnPrePageEdit(pg, "Drag & Drop");

            IDataObjectHelper doh = e.Data;

            if (doh.HasVideo())
            {
                string file = doh.GetVideo();
                if (!String.IsNullOrEmpty(file))
                {
                    this._filename = file;
                    this._fileId = this.MainWindow.MediaManager.CreateEmbeddedLink(file, null, EmbeddingLinkCreateOptions.None);
                }
            }

            MainWindowHost.OnPostPageEdit(pg, "Drag & Drop");
        }
        /// <summary>
        /// A source that is not a Video is ignored completely, base state included. Only the file
        /// id, filename, TouchVideo and RepeatVideo are copied; the preview id and ShowControls are
        /// not.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            Video av = sourceAtom as Video;
            if (av == null)
                return;

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            _fileId = av.FileId;
            _filename = av._filename;
            this.TouchVideo = av.TouchVideo;
            this.RepeatVideo = av.RepeatVideo;
        }

        public bool IsDisposed { get { return _disposed; } }

        /// <summary>
        /// Base disposal runs first. Controls and player are released only when disposing is true,
        /// with the handlers removed before the player is disposed. The preview image is released
        /// on either path, and the flag keeps a second call from doing anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    _controls?.Dispose();
                    _controls = null;

                    if (_mediaPlayer != null)
                    {
                        _mediaPlayer.ItemLoaded -= _mediaPlayer_ItemLoaded;
                        _mediaPlayer.ItemCompleted -= _mediaPlayer_ItemCompleted;
                        (_mediaPlayer as IDisposable)?.Dispose();
                        _mediaPlayer = null;
                    }
                }
                _previewImage?.Dispose();
                _previewImage = null;

                _disposed = true;
            }
        }
    }
}
