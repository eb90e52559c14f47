/*
 * A page tab that is the root atom of a page, pairing the page's children with a TabSmartSym that
 * draws the tab's label and symbol and answers for its text, font and colors. Setting TabRect,
 * loading and copying all end in CalcRects, which turns the tab rectangle into a client area and
 * resizes the smart symbol to it. Load reads the symbol, the TabVisible flag and the base atomOpen
 * data from child elements, and Save writes the symbol, flag and base data inside a Tab element.
 * Theme lookups for the tab itself go to a Window-class helper rebuilt when the parent's subclass
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.Atom
{
    /// <summary>
    /// This class implements a page tab.  It is an atom that serves as page root
    /// </summary>
	public class Tab : AtomOpen
	{
		public static string XmlNode_Object = "Tab";
        public const string XmlNode_TabVisible = "TabVisible";

		/// <summary>
		/// Written as the version attribute by Save.
		/// </summary>
		private readonly string _currentVersion = "1.0";

		private Rectangle _tabRect;


		/// <summary>
		/// Smart symbol for the tab heading; it takes its theme from the tab's parent rather than
		/// the tab, so the heading follows the parent's tab-control theme.
		/// </summary>
		public class TabSmartSym : SmartSym
		{
			public Tab _owner;

			protected TabSmartSym(MainWindow mainWindow) : base(mainWindow)
			{
			}

			public TabSmartSym(Tab owner, MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef, Label label, SmartSymLayout layout) : base(mainWindow)
			{
				_owner = owner;
				Init(rect, symbolRef, null, label, null, layout, null);
			}

			public TabSmartSym(Tab owner, MainWindow mainWindow, XPathNavigator node, bool bDisplay) : base(mainWindow)
			{
				_owner = owner;
				Load(node, bDisplay);
			}

			public override ThemePropHelper GetThemePropHelper()
			{
				return _owner.Parent.GetThemePropHelper();
			}

			/// <summary>
			/// A source that is not a TabSmartSym is ignored completely, base data included;
			/// otherwise the copy shares the source's owner.
			/// </summary>
			protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
			{
				var src = sourceAtom as TabSmartSym;
				if (src == null)
				{
					return;
				}

				base.CopyOrClone(sourceAtom, isCopy, fullCopy);
				_owner = src._owner;
			}

			/// <summary>
			/// Expects the symbol to hold at least one label at index 0.
			/// </summary>
			public Label GetLabel()
			{
				return _labels[0];
			}
		};
		private TabSmartSym _smartSymbol;

		private bool _tabVisible = true;

		private ThemePropHelper _pagePropHelper;

		/// <summary>
		/// Every set recomputes the client area and may resize the symbol's bitmap.
		/// </summary>
		public Rectangle TabRect
		{
			get => _tabRect;
			set
			{
				_tabRect = value;
				CalcRects();
			}
		}

		/// <summary>
		/// The setter repaints; Load assigns the field directly without invalidating.
		/// </summary>
		public bool TabVisible
		{
			get => _tabVisible;
			set
			{
				_tabVisible = value;
				Invalidate();
			}
		}

		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			if (_smartSymbol != null)
			{
				return _smartSymbol.GetText(type, includeFormatting, includeCode, includeSpeech);
			}
			return base.GetText(type, includeFormatting, includeCode, includeSpeech);
		}

		public TabSmartSym SmartSymbol => _smartSymbol;
		/// <summary>
		/// Getters read only from the smart symbol, while setters write both the base and the
		/// symbol so the two stay in step.
		/// </summary>
		public override FontDescr Font
		{
			get => _smartSymbol.Font;
			set
			{
				base.Font = value;
				_smartSymbol.Font = value;
			}
		}

		public override Color TextColor
		{
			get => _smartSymbol.TextColor;
			set
			{
				base.TextColor = value;
				_smartSymbol.TextColor = value;
			}
		}

		public override Color TextBackgroundColor
		{
			get => _smartSymbol.TextBackgroundColor;
			set
			{
				base.TextBackgroundColor = value;
				_smartSymbol.TextBackgroundColor = value;
			}
		}

		public override bool InHiddenCell => false;

		#region c'tors
		/// <summary>
		/// Tabs start hidden; the default symbol gets an empty rectangle and label-right layout
		/// until TabRect is set or Load replaces it.
		/// </summary>
		public Tab(MainWindow mainWindow) : base(mainWindow)
		{
			Capabilities = Capability.AcceptChildren | Capability.Saveable;
			Visible = false;

            _smartSymbol = new TabSmartSym(this, MainWindow, _tabRect, null, null, SmartSymLayout.LabelRightSymbolLeft);
            _pagePropHelper = new ThemePropHelper(this, MainWindow.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System));
        }

		/// <summary>
		/// Because the default constructor runs first, a symbol already exists; Load swaps it out
		/// when the XML holds a SmartSym element.
		/// </summary>
		public Tab(MainWindow mainWindow, XPathNavigator node, bool bDisplay) : this(mainWindow)
		{
			Load(node, bDisplay);
		}
		#endregion

		/// <summary>
		/// The symbol is told first, then the page helper is rebuilt from the top atom's theme when
		/// there is one, else the main window's, and the base is notified last.
		/// </summary>
		public override void ParentSubClassIdChanged()
		{
			_smartSymbol.ParentSubClassIdChanged();
			if (TopAtom != null)
			{
				_pagePropHelper = new ThemePropHelper(this, TopAtom.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
			}
			else
			{
				_pagePropHelper = new ThemePropHelper(this, MainWindow.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
			}
			base.ParentSubClassIdChanged();
		}

		public override ThemePropHelper GetThemePropHelper()
		{
			return _pagePropHelper;
		}

		/// <summary>
		/// Element names match case-insensitively and unknown elements are skipped; a repeated
		/// element overwrites the earlier one. TabVisible falls back to true when its value cannot
		/// be read, and CalcRects runs after everything so the symbol fits the loaded rectangle.
		/// </summary>
		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			var version = node.GetAttribute("version", String.Empty);
			var children = node.SelectChildren(XPathNodeType.Element);
			while (children.MoveNext())
			{
				if (String.Equals(children.Current.Name, SmartSym.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
				{
					_smartSymbol = new TabSmartSym(this, _mainWindow, children.Current, bDisplay);
				}
				else if (String.Equals(children.Current.Name, XmlNode_TabVisible, StringComparison.OrdinalIgnoreCase))
				{
					_tabVisible = TextConverter.Bool(children.Current.GetAttribute(XmlAttr_Value, String.Empty), true);
				}
				else if (String.Equals(children.Current.Name, "atomOpen", StringComparison.OrdinalIgnoreCase))
				{
					base.Load(children.Current, bDisplay);
				}
			}

            //If at this point we still don't have a symbol, we need to create one
            if (_smartSymbol == null)
            {
                _smartSymbol = new TabSmartSym(this, MainWindow, _tabRect, null, null, SmartSymLayout.LabelRightSymbolLeft);
            }

            CalcRects();
            return true;
		}

		/// <summary>
		/// Order inside the Tab element: version and name attributes, the symbol, the TabVisible
		/// value, then the base atom data.
		/// </summary>
		public override void Save(XmlWriter outputWriter)
		{
			outputWriter.WriteStartElement(XmlNode_Object);
			outputWriter.WriteAttributeString("version", _currentVersion);
			outputWriter.WriteAttributeString(XmlNode_Name, Name);
			_smartSymbol.Save(outputWriter);
			WriteXmlValue(outputWriter, XmlNode_TabVisible, _tabVisible.ToString());

			base.Save(outputWriter);

			outputWriter.WriteEndElement();
		}


		#region Reference counting

		/// <summary>
		/// The tab symbol's references are counted along with the base atom's.
		/// </summary>
		public override void IncrementReferences(MpsContext context)
		{
			base.IncrementReferences(context);
			if (_smartSymbol != null)
			{
				_smartSymbol.IncrementReferences(context);
			}
		}

		#endregion

		#region Atom hit testing

        //filter child caps (used to incorporate the page's visibility into RubiCon's hit testing)
        public override Capability FilterChildCaps(Atom childAtom, Capability eCapabilities)
        {
            // if the tab is hidden then make it so that is cannot process events
            if (!Visible)
            {
                // While the tab is hidden, every child's capabilities are replaced with
                // HitTestAllFlags, whatever was passed in.
                return Capability.HitTestAllFlags;
            }
            else
            {
                return eCapabilities;
            }
        }

        /// <summary>
        /// We don't have child atoms in scanning, but our children don't need caps filtered
        /// </summary>
        /// <param name="childAtom">atom to check caps against</param>
        /// <param name="eCapabilities">capability to filter</param>
        /// <returns>filtered result</returns>
        /// <remarks>
        /// Note: Added to MainWindow.EventScan in the ResetAndScanEvents method
        /// </remarks>
        public override Capability FilterChildCapsForScripting(Atom childAtom, Capability eCapabilities)
        {
            return eCapabilities;
        }
        #endregion


        #region Design time support

        /// <summary>
        /// Only the children are walked; nothing is added for the tab itself.
        /// </summary>
        public override void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
        {
            if (HasChildren)
            {
                var children = Children;
                for (var i = 0; i < children.Count; i++)
                {
                    children[i].RecurAddingDesignModeAtoms(ref atoms);
                }
            }

        }
        /// <summary>
        /// Adding the tab's own parent as a child is refused, which would otherwise form a loop.
        /// </summary>
        protected override bool CanAddChild(Atom child, Type type)
        {
            if (Parent == child)
            {
                return false;
            }
            return base.CanAddChild(child, type);
        }

        #endregion

        /// <summary>
        /// With isCopy the existing symbol receives the source's data; otherwise it is replaced by
        /// a clone of the source symbol. Sources that are not tabs are ignored.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            var src = sourceAtom as Tab;
            if (src == null)
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            if (isCopy)
            {
                _smartSymbol.Copy(src._smartSymbol);
            }
            else
            {
                _smartSymbol = (TabSmartSym)src._smartSymbol.Clone(fullCopy);
            }

            _tabRect = src._tabRect;
            _tabVisible = src._tabVisible;
            CalcRects();
        }

        /// <summary>
        /// Example with no themed tab control: a tab rect at (0,0) of 100x40 inflated by (-5,-10)
        /// gives (5,10) of 90x20, height 20 passes the check and the symbol is resized; a 28-high
        /// rect gives 8 and returns early, leaving the symbol as it was. The bitmap is only rebuilt
        /// when the box actually changes.
        /// </summary>
        private void CalcRects()
        {
            var tabClientRect = _tabRect;
            // A themed tab control, when the parent's subclass is one, decides the client area and
            // takes the tab's visibility into account.
            var tabControl = Parent != null && Parent.ThemePropHelper != null ? Parent.ThemePropHelper.SubClassId.SubClass as IThemedTabControl : null;
            if (tabControl!=null)
            {
                tabClientRect = tabControl.GetTabClientRect(tabClientRect, IsVisible());
            }
            else
            {
                // This is the default
                tabClientRect.Inflate(-5, -10);
            }

            // Don't resize smart sym to create new bitmap when we can't really see any text
            if (tabClientRect.Height < 10)
            {
                return;
            }

            if (_smartSymbol.BoundingBox != tabClientRect)
            {
                _smartSymbol.BoundingBox = tabClientRect;
                _smartSymbol.ResetLiveImage(false); // Resize the bitmap
            }
        }

        /// <summary>
        /// The base is disposed before the flag is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        private bool _disposed;

    }
}
