using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CommonRefactor.Base.DataTypes;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.Atom
{
	/// <summary>
	/// Base of every screen object: a rectangle in its parent's client space with a theme, script
	/// events, capabilities and an id. AtomOpen holds children, AtomClosed does not; the
	/// MainWindow is the root, its children are the pages and popups.
	/// </summary>
	public abstract partial class Atom : IAtom, IDisposable, ICloneable, IThemeable, IInputHandler, IScriptEventOwner
	{
		/// <summary>Outcome of drawing an atom into a DC.</summary>
		public enum DrawResult
		{
			Drawn,
			NotDrawn,
			NotNeeded,
			Ok
		}

		/// <summary>Test applied to an atom while searching or hit testing.</summary>
		public delegate bool AtomCallbackDelegate(Atom atom);

		#region Fields

		protected MainWindow _mainWindow;
		protected Rectangle _boundingBox;
		protected ThemePropHelper _propHelper;
		protected AtomTargetScanType _targetScanType = AtomTargetScanType.Scan;
		protected AtomImage _bkgImage;
		protected string _name;
		protected bool _enabled = true;
		protected string _audioCue;
		protected MovableObjectType _movableType = MovableObjectType.None;
		protected bool _layoutChanged;
		protected string _uniqueId;
		protected bool _isTarget;
		protected int _clientMargin;
		protected int _minimumSize = 1;

		private AtomOpen _parent;
		private bool _inSetParent;
		private Capability _capabilities = Capability.None;
		private bool _visible = true;
		private bool _hidden;
		private bool _locked;
		private bool _scannable = true;
		private bool _selected;
		private bool _modal;
		private bool _disposed;
		private ScriptEvents _events;
		private GroupScanType _groupScanType = GroupScanType.Default;
		private int _scanOrder;
		private Point _gridLocation;
		private AtlasPadding _padding;
		private HorizontalAlign _horizontalAlignment = HorizontalAlign.Free;
		private VerticalAlign _verticalAlignment = VerticalAlign.Free;
		private Dictionary<string, object> _customProperties;

		#endregion

		protected Atom(MainWindow mainWindow)
		{
			// The main window passes null and is its own main window.
			_mainWindow = mainWindow ?? this as MainWindow;
			_boundingBox = Rectangle.Empty;

			// The main window has no theme until its application manager is set, so its helper is
			// made when a theme is first assigned.
			if (mainWindow != null)
			{
				ITheme theme = mainWindow.Theme;
				if (theme != null)
				{
					CreatePropHelper(theme);
				}
			}
		}

		#region Hierarchy

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public MainWindow MainWindow => _mainWindow;

		/// <summary>
		/// Setting the parent moves the atom: it leaves its old parent's children and joins the
		/// new parent's. AddChild and RemoveChild set this themselves while they change the list.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual AtomOpen Parent
		{
			get => _parent;
			set
			{
				if (_parent == value)
				{
					return;
				}

				if (_inSetParent)
				{
					_parent = value;
					return;
				}

				_inSetParent = true;
				try
				{
					AtomOpen oldParent = _parent;
					if (oldParent != null && oldParent.Children.Contains(this))
					{
						oldParent.RemoveChild(this);
					}

					_parent = value;
					if (value != null && !value.Children.Contains(this) && !value.AddChild(this))
					{
						_parent = null;
					}
				}
				finally
				{
					_inSetParent = false;
				}

				OnSetParent();
			}
		}

		/// <summary>The atom whose text holds this atom, for atoms placed inside text.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Atom Owner { get; set; }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public IMainWindowHost MainWindowHost => _mainWindow?.MainWindowHost;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public IAppMngr AppMngr => _mainWindow?.AppMngr;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public IAtomDC DC => _mainWindow?.DC;

		/// <summary>The host's current mode; None when the atom has no host.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public ApplicationMode Mode => MainWindowHost != null ? MainWindowHost.Mode : ApplicationMode.None;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool HasChildren => false;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool HasHitTestChildren => HasChildren;

		/// <summary>
		/// The ancestor directly under the main window (the page or popup this atom is on), or
		/// null while the atom is not attached to a main window.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Atom TopAtom
		{
			get
			{
				if (this is MainWindow)
				{
					return null;
				}

				Atom atom = this;
				while (atom.Parent != null && !(atom.Parent is MainWindow))
				{
					atom = atom.Parent;
				}

				return atom.Parent is MainWindow ? atom : null;
			}
		}

		/// <summary>The nearest page at or above this atom.</summary>
		public Page PageOf()
		{
			for (Atom atom = this; atom != null; atom = atom.Parent)
			{
				if (atom is Page page)
				{
					return page;
				}
			}

			return null;
		}

		/// <summary>True when ancestor is a parent, grandparent and so on; includeSelf also accepts this atom.</summary>
		public bool HasAncestor(Atom ancestor, bool includeSelf)
		{
			if (ancestor == null)
			{
				return false;
			}

			for (Atom atom = includeSelf ? this : Parent; atom != null; atom = atom.Parent)
			{
				if (atom == ancestor)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsDescendantOf(Atom ancestor) => HasAncestor(ancestor, false);

		/// <summary>Z-order is the index in the parent's children; 0 without a parent.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public int ZOrder
		{
			get => _parent != null ? _parent.GetZOrderOfChild(this) : 0;
			set
			{
				if (_parent != null)
				{
					_parent.SetZOrderOfChild(this, value);
					_parent.Invalidate();
				}
			}
		}

		public void BringToFront() => ZOrder = AtomOpen.LastZOrderInsertValue;

		public void SendToBack() => ZOrder = 0;

		public void BringUp() => ZOrder = ZOrder + 1;

		public void SendDown() => ZOrder = Math.Max(0, ZOrder - 1);

		protected virtual void OnSetParent()
		{
			// An atom placed into a container takes the container's theme; pages keep their own.
			if (_parent == null || this is Page)
			{
				return;
			}

			ITheme theme = _parent.Theme;
			if (theme != null && (_propHelper == null || _propHelper.Theme != theme))
			{
				Theme = theme;
			}
		}

		protected virtual bool CanAddChild(Atom child, Type type) => false;

		public bool CanAddChild(Atom child) => child != null && CanAddChild(child, child.GetType());

		/// <summary>Lets a container change the capabilities a child shows to hit tests and the design tools.</summary>
		public virtual Capability FilterChildCaps(Atom childAtom, Capability eCapabilities) => eCapabilities;

		/// <summary>Lets a container change the capabilities a child shows to scripts.</summary>
		public virtual Capability FilterChildCapsForScripting(Atom childAtom, Capability eCapabilities) => eCapabilities;

		public virtual void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
		{
			if (this is AtomOpen open && open.HasChildren)
			{
				foreach (Atom child in open.Children)
				{
					child.RecurAddingDesignModeAtoms(ref atoms);
				}
			}
			else
			{
				atoms.Add(this);
			}
		}

		public virtual bool IsBlankButton() => false;

		#endregion

		#region Capabilities

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Capability Capabilities
		{
			get => _capabilities;
			set => _capabilities = value;
		}

		/// <summary>The capabilities after the parent's filter.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Capability EffectiveCapabilities => _parent != null ? _parent.FilterChildCaps(this, _capabilities) : _capabilities;

		/// <summary>True when every flag of cap is set.</summary>
		public bool HasCapability(Capability cap) => (_capabilities & cap) == cap;

		/// <summary>
		/// A container in the designer: it takes children that its filter leaves selectable by
		/// themselves (a standard button's symbol is part of the button, so the button is none).
		/// </summary>
		public bool IsContainer => HasCapability(Capability.AcceptChildren) && (FilterChildCaps(null, Capability.Selectable) & Capability.Selectable) != 0;

		public void AddCapabilities(Capability caps) => _capabilities |= caps;

		public void RemoveCapabilities(Capability caps) => _capabilities &= ~caps;

		#endregion

		#region Ids and names

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string UniqueId
		{
			get => _uniqueId;
			set => _uniqueId = value;
		}

		public bool HasUniqueId() => !string.IsNullOrEmpty(_uniqueId);

		/// <summary>Gives this atom a new id; recursive also renews every descendant's.</summary>
		public void GenerateUniqueId(bool recursive = false)
		{
			_uniqueId = Guid.NewGuid().ToString();
			if (recursive && this is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					child.GenerateUniqueId(true);
				}
			}
		}

		/// <summary>
		/// Gives a new id to every atom of this subtree whose id is empty or already used in it.
		/// Returns true when any id was changed.
		/// </summary>
		public bool RecursiveValidateUniqueId()
		{
			return ValidateUniqueIds(this, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
		}

		private static bool ValidateUniqueIds(Atom atom, HashSet<string> used)
		{
			bool changed = false;
			if (!atom.HasUniqueId() || !used.Add(atom._uniqueId))
			{
				atom.GenerateUniqueId(false);
				used.Add(atom._uniqueId);
				changed = true;
			}

			if (atom is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					changed |= ValidateUniqueIds(child, used);
				}
			}

			return changed;
		}

		/// <summary>This atom or the descendant with the given id, or null.</summary>
		public Atom FindUniqueId(string uniqueId)
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				return null;
			}

			if (string.Equals(_uniqueId, uniqueId, StringComparison.OrdinalIgnoreCase))
			{
				return this;
			}

			if (this is AtomOpen open)
			{
				foreach (Atom child in open.ChildrenForDrawing)
				{
					Atom found = child.FindUniqueId(uniqueId);
					if (found != null)
					{
						return found;
					}
				}
			}

			return null;
		}

		public virtual string Name
		{
			get => _name;
			set => _name = value;
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string FriendlyObjectName => GetType().Name;

		/// <summary>True when no atom of this tree already uses the name.</summary>
		public bool IsValidName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			return FindByName(this, name, null) == null;
		}

		/// <summary>
		/// Makes the name unique on the page (the current page for an atom not placed yet): an empty name or a
		/// name another atom uses gets the lowest free number after its text part.
		/// </summary>
		public void ValidateName()
		{
			// An atom not placed yet (a fresh clone) is checked against the current page.
			Atom root = (Atom)PageOf() ?? (Atom)_mainWindow?.CurrentPage ?? this;

			if (!string.IsNullOrEmpty(_name) && FindByName(root, _name, this) == null)
			{
				return;
			}

			string stem = string.IsNullOrEmpty(_name) ? FriendlyObjectName : _name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
			if (string.IsNullOrEmpty(stem))
			{
				stem = FriendlyObjectName;
			}

			for (int i = 1; ; i++)
			{
				string candidate = stem + i.ToString();
				if (FindByName(root, candidate, this) == null)
				{
					Name = candidate;
					return;
				}
			}
		}

		private static Atom FindByName(Atom atom, string name, Atom except)
		{
			if (atom != except && string.Equals(atom.Name, name, StringComparison.OrdinalIgnoreCase))
			{
				return atom;
			}

			if (atom is AtomOpen open)
			{
				foreach (Atom child in open.Children)
				{
					Atom found = FindByName(child, name, except);
					if (found != null)
					{
						return found;
					}
				}
			}

			return null;
		}

		/// <summary>Matches name (ignoring case) and type when given, and the callback when given.</summary>
		public bool IsMatch(string name, Type type, bool matchOnSubClass, AtomCallbackDelegate findCallback)
		{
			if (name != null && !string.Equals(Name, name, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (type != null)
			{
				Type myType = GetType();
				if (myType != type && !(matchOnSubClass && myType.IsSubclassOf(type)))
				{
					return false;
				}
			}

			return findCallback == null || findCallback(this);
		}

		#endregion

		#region State flags

		/// <summary>Run-time visibility (scripts show and hide atoms); Hidden is the saved design setting.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool Visible
		{
			get => _visible;
			set
			{
				if (_visible != value)
				{
					_visible = value;
					Invalidate();
				}
			}
		}

		/// <summary>Saved design setting: outside design mode it also sets the run-time visibility; the designer draws a hidden atom ghosted.</summary>
		public bool Hidden
		{
			get => _hidden;
			set
			{
				if (_hidden != value)
				{
					_hidden = value;
					if (Mode != ApplicationMode.Design)
					{
						_visible = !value;
					}
					Invalidate();
				}
			}
		}

		/// <summary>Visible and not hidden, and the same for every ancestor.</summary>
		public bool IsVisible()
		{
			for (Atom atom = this; atom != null; atom = atom.Parent)
			{
				if (!atom._visible || atom._hidden)
				{
					return false;
				}
			}

			return true;
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool Enabled
		{
			get => _enabled;
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					OnEnabled(value);
					Invalidate();
				}
			}
		}

		public bool Disabled
		{
			get => !Enabled;
			set => Enabled = !value;
		}

		protected virtual void OnEnabled(bool enabled)
		{
		}

		public bool Locked
		{
			get => _locked;
			set
			{
				_locked = value;
				Invalidate();
			}
		}

		public bool Scannable
		{
			get => _scannable;
			set
			{
				_scannable = value;
				NotifyScanChange();
			}
		}

		/// <summary>Whether scanning may stop on this atom now.</summary>
		public bool IsScannable() => _scannable && _enabled && IsVisible();

		/// <summary>A scan group is a container whose children are scanned as a group.</summary>
		public bool IsScanGroup() => HasChildren && _groupScanType != GroupScanType.PassThrough;

		public virtual bool Selectable
		{
			get => HasCapability(Capability.Selectable);
			set
			{
				if (value)
				{
					AddCapabilities(Capability.Selectable);
				}
				else
				{
					RemoveCapabilities(Capability.Selectable);
				}

				NotifyScanChange();
			}
		}

		/// <summary>Selected in the designer.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool Selected
		{
			get => _selected;
			set
			{
				if (_selected != value)
				{
					_selected = value;
					Invalidate();
				}
			}
		}

		/// <summary>Whether the designer draws the selection frame for this atom.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool VisibleSelection => true;

		public bool IsTarget
		{
			get => _isTarget;
			set
			{
				_isTarget = value;
				NotifyScanChange();
			}
		}

		public AtomTargetScanType TargetScanType
		{
			get => _targetScanType;
			set
			{
				_targetScanType = value;
				NotifyScanChange();
			}
		}

		public GroupScanType GroupScanType
		{
			get => _groupScanType;
			set
			{
				_groupScanType = value;
				NotifyScanChange();
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public int ScanOrder
		{
			get => _scanOrder;
			set => _scanOrder = value;
		}

		/// <summary>Tells the input method that the set of scannable items changed.</summary>
		protected void NotifyScanChange()
		{
			if (MainWindowHost != null && Mode != ApplicationMode.Design && !MainWindowHost.IsInputMethodSuspended())
			{
				MainWindowHost.ResetInputMethod();
			}
		}

		public virtual MovableObjectType DragType
		{
			get => _movableType;
			set
			{
				_movableType = value;
				NotifyScanChange();
			}
		}

		/// <summary>Set while the designer drags the atom, so it keeps drawing outside its clip.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsAtomDragging { get; set; }

		/// <summary>Set on atoms that live inside another atom's content (labels of a symbol, atoms in text).</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsEmbedded { get; set; }

		/// <summary>Keeps the atom where it is while its container arranges the others.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IgnoreInLayout { get; set; }

		/// <summary>True while this atom is on the main window's modal stack.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool Modal => _modal;

		/// <summary>Raised when an atom leaves the modal stack.</summary>
		public static event Action<Atom> ModalEnded;

		/// <summary>Puts this atom on top of the main window's modal stack.</summary>
		public bool ModalStart(Color overlayColor)
		{
			if (_mainWindow == null || !_mainWindow.ModalAdd(this, overlayColor))
			{
				return false;
			}

			_modal = true;
			return true;
		}

		/// <summary>Takes this atom off the modal stack; false when it is not on top.</summary>
		public bool ModalEnd()
		{
			if (!_modal)
			{
				return true;
			}

			if (_mainWindow != null && !_mainWindow.ModalRemove(this))
			{
				return false;
			}

			_modal = false;
			ModalEnded?.Invoke(this);
			return true;
		}

		public virtual string AudioCue
		{
			get => _audioCue;
			set => _audioCue = value;
		}

		/// <summary>Cue spoken for the row or column this container makes while scanning.</summary>
		public string RowColAudioCue { get; set; }

		/// <summary>Text read when the item is selected.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string TextCue { get; set; }

		/// <summary>Text the atom sends to the message window.</summary>
		public string Message { get; set; }

		/// <summary>Language id the atom's text is in.</summary>
		public string LCLID { get; set; }

		/// <summary>Data source name the atom's text is bound to.</summary>
		public string DataBinding { get; set; }

		public AtomSwipeStyle SwipeStyle { get; set; } = AtomSwipeStyle.None;

		public bool Scrollable { get; set; }

		public AtomScrollVisibility ScrollVisibility { get; set; } = AtomScrollVisibility.Auto;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public HostOverrideFlags HostOverrides { get; set; } = HostOverrideFlags.None;

		public bool HostOverrideSwipeStyle
		{
			get => (HostOverrides & HostOverrideFlags.SwipeStyle) != 0;
			set => HostOverrides = value ? HostOverrides | HostOverrideFlags.SwipeStyle : HostOverrides & ~HostOverrideFlags.SwipeStyle;
		}

		public bool HostOverrideScrollVisibility
		{
			get => (HostOverrides & HostOverrideFlags.ScrollVis) != 0;
			set => HostOverrides = value ? HostOverrides | HostOverrideFlags.ScrollVis : HostOverrides & ~HostOverrideFlags.ScrollVis;
		}

		public bool HostOverrideScrollSize
		{
			get => (HostOverrides & HostOverrideFlags.ScrollSize) != 0;
			set => HostOverrides = value ? HostOverrides | HostOverrideFlags.ScrollSize : HostOverrides & ~HostOverrideFlags.ScrollSize;
		}

		/// <summary>Cell of the atom in its parent's grid layout (X = column, Y = row).</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Point GridLocation
		{
			get => _gridLocation;
			set => _gridLocation = value;
		}

		/// <summary>Distances to the parent's client edges, kept for right, bottom and stretch alignment.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtlasPadding Padding
		{
			get => _padding;
			set => _padding = value;
		}

		public HorizontalAlign HorizontalAlignment
		{
			get => _horizontalAlignment;
			set
			{
				_horizontalAlignment = value;
				UpdatePadding();
				_parent?.PendLayout();
			}
		}

		public VerticalAlign VerticalAlignment
		{
			get => _verticalAlignment;
			set
			{
				_verticalAlignment = value;
				UpdatePadding();
				_parent?.PendLayout();
			}
		}

		/// <summary>Records the current distances to the parent's client edges.</summary>
		protected void UpdatePadding()
		{
			if (_parent == null)
			{
				return;
			}

			Rectangle client = _parent.ClientRect;
			_padding = new AtlasPadding(_boundingBox.X, _boundingBox.Y, client.Width - _boundingBox.Right, client.Height - _boundingBox.Bottom);
		}

		public int ClientMargin
		{
			get => _clientMargin;
			set
			{
				_clientMargin = value;
				PendLayout();
				Invalidate();
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public int MinimumSize => _minimumSize;

		/// <summary>Script-set values kept with the atom while it is open.</summary>
		public object GetCustomProperty(string propertyName)
		{
			if (propertyName == null || _customProperties == null)
			{
				return null;
			}

			return _customProperties.TryGetValue(propertyName, out object value) ? value : null;
		}

		public void SetCustomProperty(string propertyName, object value)
		{
			if (propertyName == null)
			{
				return;
			}

			_customProperties ??= new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			_customProperties[propertyName] = value;
		}

		#endregion

		#region Activation and modes

		public virtual void OnActivate(bool bActivate)
		{
		}

		public virtual void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
		{
			Invalidate();
		}

		public virtual void OnInputMethodChanged(InputMethodType oldType, InputMethodType newType)
		{
		}

		/// <summary>Advances animations; the base has none.</summary>
		public virtual AnimStatus Update(int curTic) => AnimStatus.None;

		/// <summary>Called before the atom is deleted in the designer.</summary>
		public virtual void BeforeDelete()
		{
		}

		/// <summary>Called after the designer moved the atom.</summary>
		public virtual void AfterMove()
		{
			UpdatePadding();
		}

		/// <summary>Called after the atom's size changed in a layout or in the designer.</summary>
		public virtual void AfterResize()
		{
			UpdatePadding();
		}

		/// <summary>Called when an atom this one owns (as in its text) was resized.</summary>
		public virtual void AfterOwnedAtomResized(Atom atom)
		{
			Invalidate();
		}

		/// <summary>Called before an atom this one owns is deleted.</summary>
		public virtual void BeforeOwnedAtomDeleted(Atom atom)
		{
		}

		#endregion

		#region Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				if (_mainWindow != null && _mainWindow != this && MouseCapture)
				{
					_mainWindow.MouseCapture = null;
				}

				_bkgImage?.Dispose();
				_bkgImage = null;
			}

			_disposed = true;
		}

		#endregion
	}
}
