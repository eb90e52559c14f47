using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.AppManager;
using ProjectSys;

namespace PelteMex.Atom
{
	// Input, focus, editing in place, the scanning screen model, script events and text.
	public abstract partial class Atom
	{
		#region Focus and capture

		/// <summary>Whether this atom has the main window's focus; setting it takes or gives up the focus.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool Focus
		{
			get => _mainWindow != null && _mainWindow != this && _mainWindow.Focus == this;
			set
			{
				if (_mainWindow == null || _mainWindow == this)
				{
					return;
				}

				if (value)
				{
					_mainWindow.Focus = this;
				}
				else if (_mainWindow.Focus == this)
				{
					_mainWindow.Focus = null;
				}
			}
		}

		/// <summary>Called when the atom gains or loses the focus; returning false refuses it.</summary>
		public virtual bool OnFocus(bool bFocus) => true;

		/// <summary>Whether the main window sends all mouse events to this atom.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool MouseCapture
		{
			get => _mainWindow != null && _mainWindow != this && _mainWindow.MouseCapture == this;
			set
			{
				if (_mainWindow == null || _mainWindow == this)
				{
					return;
				}

				if (value)
				{
					_mainWindow.MouseCapture = this;
				}
				else if (_mainWindow.MouseCapture == this)
				{
					_mainWindow.MouseCapture = null;
				}
			}
		}

		/// <summary>The main window's mouse cursor.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtomCursor Cursor
		{
			get => _mainWindow?.Cursor;
			set
			{
				if (_mainWindow != null)
				{
					_mainWindow.Cursor = value;
				}
			}
		}

		/// <summary>
		/// The cursor over local point p; bInEditableArea reports a point over text that can be
		/// edited. The base keeps the cursor it is given.
		/// </summary>
		public virtual void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
		{
		}

		#endregion

		#region Mouse, keys and drag and drop (IInputHandler)

		// Mouse coordinates are in the atom's local space.

		public virtual void OnMouseDown(MouseEventArgs e)
		{
		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{
		}

		public virtual void OnMouseUp(MouseEventArgs e)
		{
		}

		public virtual void OnMouseDoubleClick(MouseEventArgs e)
		{
		}

		public virtual void OnMouseEnter(MouseEventArgs e)
		{
		}

		public virtual void OnMouseLeave()
		{
		}

		/// <summary>The mouse came over this atom, which has nothing to run when selected.</summary>
		public virtual void OnMouseEnterUnexecutable()
		{
		}

		/// <summary>
		/// A selection by a switch, a dwell or a touch: down and up act as a press and release at
		/// the given point, cancel drops a press that was started.
		/// </summary>
		public virtual void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
		{
			switch (type)
			{
				case OnSelectType.Down:
					OnMouseDown(e);
					break;
				case OnSelectType.Up:
					OnMouseUp(e);
					break;
				case OnSelectType.Cancel:
					MouseCapture = false;
					OnMouseLeave();
					break;
			}
		}

		public virtual void OnKeyDown(KeyEventArgs e)
		{
		}

		public virtual void OnKeyUp(KeyEventArgs e)
		{
		}

		public virtual void OnKeyPress(KeyPressEventArgs e)
		{
		}

		public virtual void OnDragEnter(DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
		}

		public virtual void OnDragOver(DragEventArgs e)
		{
		}

		public virtual void OnDragDrop(DragEventArgs e)
		{
		}

		public virtual void OnDragLeave(EventArgs e)
		{
		}

		// Drags that the host draws itself (items dragged in from the page around the board)
		// arrive as visual drags and are handled as ordinary drag and drop.

		public void OnVisualDragEnter(DragEventArgs e) => OnDragEnter(e);

		public void OnVisualDragOver(DragEventArgs e) => OnDragOver(e);

		public void OnVisualDragDrop(DragEventArgs e) => OnDragDrop(e);

		public void OnVisualDragLeave(DragEventArgs e) => OnDragLeave(e);

		public virtual void OnSysButtonDown(SysButton eBtn)
		{
		}

		public virtual void OnSysButtonUp(SysButton eBtn)
		{
		}

		#endregion

		/// <summary>
		/// Scanning or a pointer highlighted (or left) this atom: repaints it, speaks its audio
		/// cue when cues are on and raises its Highlighted event (and Scanned when scanning
		/// reached it).
		/// </summary>
		public virtual void OnHighlight(bool highlight, bool isMouse, IScreenModelItem item, bool suppressAudioCue)
		{
			Invalidate();

			if (highlight && !suppressAudioCue && _mainWindow != null && AppMngr?.SettingsCache != null && AppMngr.SettingsCache.SpeakAudioCue)
			{
				string cue = item?.AudioCue;
				if (string.IsNullOrEmpty(cue))
				{
					cue = AudioCue;
				}
				if (string.IsNullOrEmpty(cue))
				{
					cue = GetText(GetTextType.Speaking, false, false, false);
				}
				if (!string.IsNullOrEmpty(cue))
				{
					_mainWindow.SoundManager?.SpeakAudioCue(cue);
				}
			}

			HandleEvent(ScriptEventType.Highlighted, new[]
			{
				new EventObjectSetting(EventObjectType.ThisObject, this),
				new EventObjectSetting(EventObjectType.IsHighlight, highlight),
				new EventObjectSetting(EventObjectType.IsMouse, isMouse)
			});

			if (highlight && !isMouse)
			{
				HandleEvent(ScriptEventType.Scanned);
			}
		}

		#region Editing in place

		/// <summary>Starts, resets or ends editing the atom's text where it is; returns the editor atom.</summary>
		public virtual Atom EditInPlace(EditInPlaceCmd eCmd, Point p) => null;

		/// <summary>Whether the editor's client area contains the point.</summary>
		public virtual bool EditInPlaceClientContains(int x, int y) => ClientRect.Contains(x, y);

		/// <summary>Whether the editor stays open once started (an editor that acts at once and is done returns false).</summary>
		public virtual bool EditInPlacePersists() => true;

		public virtual bool KeyCancelsEditInPlace(KeyEventArgs e) => e.KeyCode == Keys.Escape;

		public virtual bool KeyCompletesEditInPlace(KeyEventArgs e) => e.KeyCode == Keys.Tab;

		#endregion

		#region Screen model

		/// <summary>
		/// Adds the items scanning and other input methods can stop on for this atom and, unless
		/// it stands for them as one item, for its children. The target (the root) adds only its
		/// drop targets. The dragged atom, hidden, disabled, locked (unless allowed) and covered
		/// atoms are left out.
		/// </summary>
		public virtual Atom AddToScreenModel(Atom target, List<IScreenModelItem> modelList, List<Atom> occludeList, Capability eCapabilities, ScreenModelFlags flags, Atom dragAtom)
		{
			if (this == dragAtom)
			{
				return null;
			}
			if ((!_visible || _hidden) && (eCapabilities & Capability.HitTestAllowHidden) == 0)
			{
				return null;
			}
			if (!_enabled && (eCapabilities & Capability.HitTestAllowDisabled) == 0)
			{
				return null;
			}
			if (_locked && Mode == ApplicationMode.Design && (eCapabilities & Capability.HitTestAllowLocked) == 0)
			{
				return null;
			}
			if (occludeList != null && occludeList.Count > 0 && isOccluded(occludeList))
			{
				return null;
			}

			bool isRoot = this == target;
			int first = modelList.Count;
			if ((!isRoot && _scannable) || (isRoot && (flags & ScreenModelFlags.DragTarget) != 0))
			{
				OnAddToScreenModel(modelList, flags, isRoot);
			}

			bool descend = isRoot;
			if (!descend)
			{
				descend = true;
				for (int i = first; i < modelList.Count; i++)
				{
					IScreenModelItem item = modelList[i];
					if (item.TargetAtom != this && !(item.TargetAtom != null && item.TargetAtom.HasAncestor(this, false)))
					{
						continue;
					}
					// A selectable item or a target stands for the atom; a group does so only
					// when scanning steps into groups.
					if ((item.Flags & ScreenModelItemFlags.IsGroup) == 0 || (flags & ScreenModelFlags.GroupScan) != 0)
					{
						descend = false;
						break;
					}
				}
			}

			if (descend && this is AtomOpen open)
			{
				foreach (Atom child in open.ChildrenForDrawing)
				{
					child.AddToScreenModel(target, modelList, occludeList, eCapabilities, flags, dragAtom);
				}
			}

			return target;
		}

		/// <summary>Adds this atom's own item: a drop target, a draggable or a selectable item.</summary>
		public virtual void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
		{
			ScreenModelItemFlags itemFlags = ScreenModelItemFlags.None;
			if ((flags & ScreenModelFlags.DragTarget) != 0)
			{
				if (isRootAtom || _isTarget)
				{
					itemFlags = ScreenModelItemFlags.IsTarget;
				}
			}
			else if ((flags & ScreenModelFlags.DragSource) != 0 && _movableType != MovableObjectType.None)
			{
				itemFlags = ScreenModelItemFlags.IsSelectable | ScreenModelItemFlags.IsDraggable;
			}
			else if ((EffectiveCapabilities & Capability.Selectable) != 0 && CanExecute())
			{
				itemFlags = ScreenModelItemFlags.IsSelectable;
			}

			if (itemFlags != ScreenModelItemFlags.None)
			{
				ScreenModelItem item = new ScreenModelItem(this, itemFlags);
				item.AudioCue = AudioCue;
				modelList.Add(item);
			}
		}

		/// <summary>Whether an atom in occludeList (not this atom or an ancestor) covers this one.</summary>
		protected virtual bool isOccluded(List<Atom> occludeList)
		{
			Rectangle rect = ScreenRect;
			foreach (Atom atom in occludeList)
			{
				if (atom == null || atom == this || HasAncestor(atom, false))
				{
					continue;
				}
				if (atom.OcclusionRect.Contains(rect))
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Script events

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public ScriptEvents Events
		{
			get => _events ??= new ScriptEvents(this);
			set => _events = value;
		}

		/// <summary>Script events this atom can raise: targets raise target events, draggable atoms drag events.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual ScriptEventType SupportedEventTypes
		{
			get
			{
				ScriptEventType types = ScriptEventType.Scanned | ScriptEventType.Highlighted;
				if (_movableType != MovableObjectType.None)
				{
					types |= ScriptEvent.AllDragEventTypes;
				}
				if (_isTarget)
				{
					types |= ScriptEvent.AllTargetEventTypes;
				}
				return types;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual ScriptEventType DefaultEventType => ScriptEventType.None;

		/// <summary>The project folder the atom's page record is in.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public MpsFolder ProjectFolder => PageOf()?.PageRecord?.FirstParent as MpsFolder;

		/// <summary>Media reference path: the page's path and the atom's id.</summary>
		public virtual string GetRefPath()
		{
			Page page = PageOf();
			string pagePath = page != null && page != this ? page.GetRefPath() : string.Empty;
			return pagePath + "\\A" + (_uniqueId ?? string.Empty);
		}

		/// <summary>
		/// Runs the atom's script for the event, if it has one. Settings default to this object;
		/// immediate evaluates it to the end before returning instead of queueing it.
		/// </summary>
		public bool HandleEvent(ScriptEventType eventType, EventObjectSetting[] settings = null, bool immediate = false)
		{
			ScriptEvent scriptEvent = Events.GetValidEvent(eventType);
			return RunEvent(scriptEvent, settings, immediate);
		}

		/// <summary>Runs the named (object-specific) event's script, if there is one.</summary>
		public bool HandleEvent(string eventName)
		{
			ScriptEvent scriptEvent = eventName != null ? Events.GetEvent(eventName) : null;
			if (scriptEvent == null || string.IsNullOrEmpty(scriptEvent.Script))
			{
				return false;
			}
			return RunEvent(scriptEvent, null, false);
		}

		private bool RunEvent(ScriptEvent scriptEvent, EventObjectSetting[] settings, bool immediate)
		{
			if (scriptEvent == null || _mainWindow == null)
			{
				return false;
			}

			settings ??= new[] { new EventObjectSetting(EventObjectType.ThisObject, this) };
			if (immediate)
			{
				_mainWindow.EvaluateEvent(scriptEvent, settings);
				return true;
			}

			return _mainWindow.ExecuteEvent(scriptEvent, settings);
		}

		/// <summary>Whether selecting the atom does something: always, or when it has a Selected script.</summary>
		public bool CanExecute(bool alwaysExecutable)
		{
			return alwaysExecutable || Events.HasScript(ScriptEventType.Selected);
		}

		public virtual bool CanExecute() => CanExecute(false);

		/// <summary>Whether this atom or one below it has a script that runs on user action.</summary>
		public bool HasInteractiveActionScript()
		{
			foreach (ScriptEvent scriptEvent in Events)
			{
				if (!string.IsNullOrEmpty(scriptEvent.Script) && scriptEvent.Type != ScriptEventType.PageOpen && scriptEvent.Type != ScriptEventType.PageClose)
				{
					return true;
				}
			}

			if (this is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					if (child.HasInteractiveActionScript())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>Counts the media and scripts the atom uses.</summary>
		public virtual void IncrementReferences(MpsContext context)
		{
			if (context == null)
			{
				return;
			}

			_events?.IncrementReferences(context);
			_bkgImage?.IncrementReferences(context, GetRefPath());
		}

		/// <summary>Reports the symbols and scripts the atom and its children need when exported.</summary>
		public virtual void DiscoverExportDependencies(IExportDiscovery exportDiscovery)
		{
			_events?.DiscoverExportDependencies(this, exportDiscovery);
			for (AtomImageType type = AtomImageType.Normal; type < AtomImageType._Max; type++)
			{
				string symbolId = _bkgImage?.GetSymbolId(type);
				if (!string.IsNullOrEmpty(symbolId))
				{
					exportDiscovery.AddSymbol(symbolId);
				}
			}

			if (this is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					child.DiscoverExportDependencies(exportDiscovery);
				}
			}
		}

		/// <summary>Recomputes code embedded in the text of this atom and its children.</summary>
		public void RecomputeEmbeddedCode()
		{
			RecomputeCode();
			if (this is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					child.RecomputeEmbeddedCode();
				}
			}
		}

		public virtual void RecomputeCode()
		{
		}

		#endregion

		#region Text

		/// <summary>Text of the atom chained into its owner's text.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string ChunkText => GetText(GetTextType.Plain, false, false, false);

		public virtual string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech) => string.Empty;

		/// <summary>The atom's plain text.</summary>
		public string GetText() => GetText(GetTextType.Plain, false, false, false);

		public virtual void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
		}

		/// <summary>Sets text as typed by the user (braces are literal).</summary>
		public void SetText(string text) => SetText(text, true, SymbolateType.Default);

		public virtual bool DoesTheTextFit(int inSoManyLines) => true;

		public virtual void DoSymbolateAll(bool changeMode)
		{
		}

		public virtual void DoDesymbolateAll(bool changeMode)
		{
		}

		public virtual string PropertySpeakText
		{
			get => GetText(GetTextType.Speaking, false, false, true);
			set { }
		}

		public virtual string PropertySymbol
		{
			get => null;
			set { }
		}

		public virtual int PropertySymbolateHgt
		{
			get => 0;
			set { }
		}

		public virtual SymbolateLocation PropertySymbolateLoc
		{
			get => default;
			set { }
		}

		public virtual SymbolateWordType PropertySymbolateWhat
		{
			get => default;
			set { }
		}

		public virtual List<string> PropertySymbolateWords
		{
			get => null;
			set { }
		}

		/// <summary>Speaks the atom's text; finishedCallback runs when it has been spoken (at once when there is none).</summary>
		public void SpeakText(SoundFinishedCallback finishedCallback)
		{
			string text = GetText(GetTextType.Speaking, false, false, true);
			if (string.IsNullOrEmpty(text) || _mainWindow?.SoundManager == null)
			{
				finishedCallback?.Invoke();
				return;
			}

			_mainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, true, null, finishedCallback);
		}

		/// <summary>Speaks the atom's text with the user's highlight settings.</summary>
		public void ReadAndHighlightYourText(TTSHighlightType hType, SoundFinishedCallback finishedCallback)
		{
			ISettingsCache settings = AppMngr?.SettingsCache;
			ReadAndHighlightYourText(hType,
				settings?.TextHighlightStyle1 ?? TTSRangeHighlightType.FillColor, settings?.TextHighlightColor1 ?? Color.Red,
				settings?.TextHighlightStyle2 ?? TTSRangeHighlightType.OutlineColor, settings?.TextHighlightColor2 ?? Color.Black,
				finishedCallback);
		}

		public void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle, Color highlightColor, SoundFinishedCallback finishedCallback)
		{
			ReadAndHighlightYourText(hType, highlightStyle, highlightColor, highlightStyle, highlightColor, finishedCallback);
		}

		/// <summary>
		/// Speaks the atom's text, highlighting as it goes. The base has no text and reports
		/// completion at once, so a script waiting on it goes on.
		/// </summary>
		public virtual void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, Color highlightColor1,
			TTSRangeHighlightType highlightStyle2, Color highlightColor2, SoundFinishedCallback finishedCallback)
		{
			finishedCallback?.Invoke();
		}

		#endregion

		#region Properties for the designer

		/// <summary>The properties the designer shows for this atom.</summary>
		public virtual IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			yield return new AtomPropertyDef(nameof(Name), AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef(nameof(Events), AtomPropertyType.Events);
			yield return new AtomPropertyDef(nameof(Hidden), AtomPropertyType.Hidden);
			yield return new AtomPropertyDef(nameof(Disabled), AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);
		}

		#endregion
	}
}
