/*
 * Lays out a tab control atom: a strip of tab headers across the top, _tabHeight high, and a body
 * below it whose Tab children are the pages. Tab positions are indices into the list GetTabs
 * rebuilds from Children on each call, and _activeTab picks the one page that is shown. Each path
 * that changes the tabs, the sizes or the active index ends by calling UpdateTabs. UpdateTabs
 * clamps the active index, sizes every page to the body and gives each page its header rectangle
 * from GetTabRects. Tab width, tab height and the active index are saved as child elements next to
 * the base atom's own content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	/// <summary>
	/// A set of tab pages: a strip of tab headers along the top and a body below it. Each page is
	/// a Tab child filling the body; only the active one is visible, and clicking a header makes
	/// its tab active.
	/// </summary>
	public class TabControl : AtomOpen
	{
		public static new string XmlNode_Object = "TabControl";
		private const string XmlNode_TabWidth = "tabWidth";
		private const string XmlNode_TabHeight = "tabHeight";
		private const string XmlNode_ActiveTab = "activeTab";
		/// <summary>
		/// These defaults are also what Load falls back to when a stored value does not parse as an
		/// integer.
		/// </summary>
		private const int DefaultTabWidth = 100;
		private const int DefaultTabHeight = 40;
		private readonly string _currentVersion = "1.0";

		private int _tabWidth = DefaultTabWidth;
		private int _tabHeight = DefaultTabHeight;
		/// <summary>
		/// Index into GetTabs. It stays 0 when there are no tabs, which is why GetActiveTabIndex
		/// reports -1 in that case.
		/// </summary>
		private int _activeTab;

		/// <summary>
		/// The tab pages in order. Adding by label makes a new tab whose header shows the label.
		/// </summary>
		public sealed class TabPages
		{
			private readonly TabControl _owner;

			internal TabPages(TabControl owner)
			{
				_owner = owner;
			}

			public int Count => _owner.GetTabs().Count;

			public Tab this[int index] => _owner.GetTab(index);

			public int IndexOf(Tab tab) => _owner.GetTabs().IndexOf(tab);

			public Tab Add(string label) => Insert(int.MaxValue, label);

			/// <summary>Inserts a new tab before the tab at index (at the end when index is past it).</summary>
			public Tab Insert(int index, string label)
			{
				Tab tab = new Tab(_owner._mainWindow);
				tab.SmartSymbol.Text = label ?? string.Empty;
				tab.GenerateUniqueId(false);

				List<Tab> tabs = _owner.GetTabs();
				// The tabs list is taken before the add, so its count is the old one. An in-range
				// index reuses that tab's z-order, so the new tab lands before it; any other index
				// appends the tab at the end.
				int zOrder = (index < 0 || index >= tabs.Count) ? LastZOrderInsertValue : _owner.GetZOrderOfChild(tabs[index]);
				_owner.AddChild(tab, zOrder, true);
				if (tabs.Count == 0)
				{
					_owner._activeTab = 0;
				}
				else if (index >= 0 && index <= _owner._activeTab)
				{
					_owner._activeTab++;
				}
				_owner.UpdateTabs();
				return tab;
			}

			/// <summary>
			/// An out-of-range index gives a null tab, which IndexOf does not find, so nothing is
			/// removed.
			/// </summary>
			public void RemoveAt(int index) => Remove(_owner.GetTab(index));

			public void Remove(Tab tab)
			{
				int index = IndexOf(tab);
				if (index < 0)
				{
					return;
				}

				_owner.RemoveChild(tab);
				tab.Dispose();
				// With A, B, C and C active (2), removing C leaves 2 >= Count, so B becomes
				// active. Removing A while B is active moves the index from 1 to 0, still B.
				// Removing the active tab itself leaves the index in place, so the next tab takes
				// over.
				if (index < _owner._activeTab || _owner._activeTab >= Count)
				{
					_owner._activeTab = Math.Max(0, _owner._activeTab - 1);
				}
				_owner.UpdateTabs();
			}
		}

		public TabControl(MainWindow mainWindow)
			: this(mainWindow, new Rectangle(0, 0, 400, 300))
		{
		}

		public TabControl(MainWindow mainWindow, Rectangle rect)
			: base(mainWindow)
		{
			Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable |
				Capability.Movable | Capability.Saveable | Capability.Sizable;
			_layoutType = AtomLayoutType.FreeForm;
			_boundingBox = rect;
			TabPageCollection = new TabPages(this);
		}

		/// <summary>
		/// Chaining through the default constructor creates the fields and TabPageCollection before
		/// Load runs.
		/// </summary>
		public TabControl(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
			: this(mainWindow)
		{
			Load(node, bDisplay);
		}

		public TabPages TabPageCollection { get; }

		public override string XmlNode_ObjectProp => XmlNode_Object;

		public override string FriendlyObjectName => "TabControl";

		public override ThemeClassType ClassType => ThemeClassType.TabControl;

		public int TabWidth
		{
			get => _tabWidth;
			set
			{
				_tabWidth = Math.Max(0, value);
				UpdateTabs();
			}
		}

		public int TabHeight
		{
			get => _tabHeight;
			set
			{
				_tabHeight = Math.Max(0, value);
				UpdateTabs();
			}
		}

		/// <summary>The tab pages live in the body, below the tab strip.</summary>
		public override Rectangle ClientRect => GetBodyRect();

		/// <summary>The body below the tab strip, in local coordinates.</summary>
		public Rectangle GetBodyRect()
		{
			Rectangle local = LocalRect;
			// The strip height is clamped to the control's height, so the body never has a
			// negative height. A 300-high control with 40-high tabs gives a body at y 40 that is
			// 260 high.
			int height = Math.Min(_tabHeight, local.Height);
			return new Rectangle(0, height, local.Width, local.Height - height);
		}

		/// <summary>The tab strip along the top, in local coordinates.</summary>
		public Rectangle GetTabRect() => new Rectangle(0, 0, Size.Width, Math.Min(_tabHeight, Size.Height));

		/// <summary>The header rectangle of each tab, in local coordinates.</summary>
		public Rectangle[] GetTabRects()
		{
			List<Tab> tabs = GetTabs();
			Rectangle[] rects = new Rectangle[tabs.Count];
			IThemedTabControl themed = ThemePropHelper?.SubClassId.SubClass as IThemedTabControl;
			int x = themed != null ? themed.GetTabMetric(ThemedTabControlMetrics.FirstTabInset) : 0;
			int spacing = themed != null ? themed.GetTabMetric(ThemedTabControlMetrics.TabSpacing) : 0;
			int activeDiff = themed != null ? themed.GetTabMetric(ThemedTabControlMetrics.ActiveTabHeightDiff) : 0;

			for (int i = 0; i < tabs.Count; i++)
			{
				// A hidden tab gets an empty header that takes no room and contains no point, so
				// it cannot be clicked.
				if (!tabs[i].TabVisible)
				{
					rects[i] = Rectangle.Empty;
					continue;
				}

				// Inactive headers start activeDiff lower and are that much shorter, which raises
				// the active one. With inset 4, spacing 2 and width 100, headers start at x 4, 106
				// and 208.
				int diff = (i == _activeTab) ? 0 : activeDiff;
				rects[i] = new Rectangle(x, diff, _tabWidth, Math.Max(0, _tabHeight - diff));
				x += _tabWidth + spacing;
			}

			return rects;
		}

		public Tab GetTab(int index)
		{
			List<Tab> tabs = GetTabs();
			return (index >= 0 && index < tabs.Count) ? tabs[index] : null;
		}

		public Tab GetActiveTab() => GetTab(_activeTab);

		public int GetActiveTabIndex() => GetTabs().Count > 0 ? _activeTab : -1;

		public void SetActiveTab(int index)
		{
			// Repeating the current index is ignored, so no redundant relayout happens.
			if (index < 0 || index >= GetTabs().Count || index == _activeTab)
			{
				return;
			}

			_activeTab = index;
			UpdateTabs();
		}

		private List<Tab> GetTabs()
		{
			List<Tab> tabs = new List<Tab>();
			foreach (Atom child in Children)
			{
				if (child is Tab tab)
				{
					tabs.Add(tab);
				}
			}
			return tabs;
		}

		/// <summary>Sizes every page to the body, shows the active one only and places the headers.</summary>
		private void UpdateTabs()
		{
			List<Tab> tabs = GetTabs();
			// The active index is clamped before GetTabRects reads it, so the raised header
			// matches the visible page. For example, a loaded index of 5 with 3 tabs becomes 2.
			if (_activeTab >= tabs.Count)
			{
				_activeTab = Math.Max(0, tabs.Count - 1);
			}

			Rectangle body = new Rectangle(Point.Empty, GetBodyRect().Size);
			Rectangle[] headers = GetTabRects();
			for (int i = 0; i < tabs.Count; i++)
			{
				tabs[i].BoundingBox = body;
				tabs[i].Visible = (i == _activeTab);
				tabs[i].TabRect = headers[i];
			}

			Invalidate();
		}

		protected override void OnUpdateLayout()
		{
			UpdateTabs();
		}

		protected override void OnAddChild(Atom newChild)
		{
			base.OnAddChild(newChild);
			if (newChild is Tab)
			{
				newChild.Theme = Theme;
			}
		}

		protected override bool CanAddChild(Atom child, Type type)
		{
			// Only a Tab or a subclass of Tab may become a child, so the control holds nothing but
			// pages.
			return child != null && (type == typeof(Tab) || type.IsSubclassOf(typeof(Tab)));
		}

		/// <summary>A click on a header makes its tab active.</summary>
		public override void OnMouseDown(MouseEventArgs e)
		{
			Rectangle[] headers = GetTabRects();
			for (int i = 0; i < headers.Length; i++)
			{
				// Header rectangles are local, like the click location, and the first header that
				// contains the point wins.
				if (headers[i].Contains(e.Location))
				{
					SetActiveTab(i);
					return;
				}
			}
		}

		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);
			// The strip and body depend on the size, so only size changes need a relayout.
			if ((type & AtomTransformType.Size) != 0)
			{
				UpdateTabs();
			}
		}

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator cur = iter.Current;
				string value = cur.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(cur.Name, XmlNode_TabWidth, StringComparison.OrdinalIgnoreCase))
				{
					_tabWidth = TextConverter.Int(value, DefaultTabWidth);
				}
				else if (string.Equals(cur.Name, XmlNode_TabHeight, StringComparison.OrdinalIgnoreCase))
				{
					_tabHeight = TextConverter.Int(value, DefaultTabHeight);
				}
				else if (string.Equals(cur.Name, XmlNode_ActiveTab, StringComparison.OrdinalIgnoreCase))
				{
					_activeTab = TextConverter.Int(value, 0);
				}
				else if (string.Equals(cur.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					base.Load(cur, bDisplay);
				}
			}

			// The relayout runs after all elements are read, so the loaded active index is checked
			// against the loaded tabs.
			UpdateTabs();
			return true;
		}

		public override void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			WriteXmlValue(writer, XmlNode_TabWidth, _tabWidth.ToString());
			WriteXmlValue(writer, XmlNode_TabHeight, _tabHeight.ToString());
			WriteXmlValue(writer, XmlNode_ActiveTab, _activeTab.ToString());
			base.Save(writer);
			writer.WriteEndElement();
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			// A source of another type copies nothing, not even the base state.
			if (sourceAtom is not TabControl source)
			{
				return;
			}

			_tabWidth = source._tabWidth;
			_tabHeight = source._tabHeight;
			_activeTab = source._activeTab;
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			UpdateTabs();
		}
	}
}
