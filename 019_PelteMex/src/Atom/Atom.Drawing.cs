using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.XPath;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.Atom
{
	// Drawing, invalidation, layout and theme properties.
	public abstract partial class Atom
	{
		private IAtomRenderer _atomRenderer;
		private AtomMatrix _drawMatrix = new AtomMatrix();
		private bool _layoutEnabled = true;
		private bool _inUpdateLayout;
		private ThemeSubClassId _subClassIdValue;
		private XPathNavigator _pendingThemeProp;

		/// <summary>While set, atoms draw even when a higher child of the main window covers them.</summary>
		public static bool IgnoreZOrderInDraw { get; set; }

		#region Drawing

		/// <summary>The renderer registered for this atom's type, made on first use.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		protected IAtomRenderer AtomRenderer => _atomRenderer ??= AtomRendererFactory.Create(this);

		public virtual DrawResult Draw(IAtomDC dc)
		{
			if (dc == null)
			{
				return DrawResult.NotDrawn;
			}

			return AtomRenderer.Draw(dc, ref _drawMatrix);
		}

		/// <summary>A DC set to this atom's client space on the main window's DC; restore prevState when done.</summary>
		public IAtomDC GetClientDC(out AtomDcState prevState)
		{
			IAtomDC dc = DC;
			if (dc == null)
			{
				prevState = null;
				return null;
			}

			prevState = dc.GetState();
			dc.ResetClipping();
			dc.SetClientSpace(ScreenClientMatrix, ClientRect.Size);
			return dc;
		}

		/// <summary>Disabled atoms draw their colours in the theme's disabled tint.</summary>
		public Color GetAdjustedColor(Color inputColor) => _enabled ? inputColor : inputColor.StateColor(ControlState.Disabled);

		/// <summary>
		/// True for an atom of a grid container whose cell lies outside the grid (a child pushed
		/// out of a full grid); such atoms are not drawn.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool InHiddenCell
		{
			get
			{
				if (_parent == null || _parent.LayoutType != AtomLayoutType.Grid || !HasCapability(Capability.Movable) || _locked || IgnoreInLayout)
				{
					return false;
				}

				return _gridLocation.X < 0 || _gridLocation.Y < 0 || _gridLocation.X >= _parent.GridColumns || _gridLocation.Y >= _parent.GridRows;
			}
		}

		/// <summary>Whether what is behind the atom shows through it.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual bool IsTransparent => _propHelper == null || BgColor.CurVal.A != 255 || Shape.CurVal != ShapeType.Rectangle;

		/// <summary>Whether a hidden atom still shows its border in the designer.</summary>
		protected virtual bool WantHiddenBorder => true;

		public virtual void Invalidate()
		{
			Invalidate(LocalRect);
		}

		/// <summary>Asks for the given local rectangle to be redrawn.</summary>
		public virtual void Invalidate(Rectangle rect)
		{
			if (_mainWindow == null || _mainWindow == this)
			{
				return;
			}

			LocalToScreen(ref rect);
			_mainWindow.Invalidate(rect);
		}

		/// <summary>Redraws an area given in the parent's client space (where the atom was).</summary>
		private void InvalidateInParent(Rectangle rect)
		{
			if (_parent != null)
			{
				_parent.ClientToScreen(ref rect);
				_mainWindow?.Invalidate(rect);
			}
		}

		#endregion

		#region Layout

		/// <summary>While false, layout requests are only remembered; turning it on runs a pending layout.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool LayoutEnabled
		{
			get => _layoutEnabled;
			set
			{
				_layoutEnabled = value;
				if (value && _layoutChanged)
				{
					UpdateLayout();
				}
			}
		}

		/// <summary>Asks for the atom to lay out its content; runs at once unless layout is disabled.</summary>
		public void PendLayout()
		{
			_layoutChanged = true;
			if (_layoutEnabled)
			{
				UpdateLayout();
			}
		}

		/// <summary>Runs the layout, once more if a new request came in while it ran.</summary>
		public void UpdateLayout()
		{
			if (_inUpdateLayout)
			{
				_layoutChanged = true;
				return;
			}

			_inUpdateLayout = true;
			try
			{
				for (int pass = 0; pass < 2 && _layoutChanged; pass++)
				{
					_layoutChanged = false;
					OnUpdateLayout();
				}
				_layoutChanged = false;
			}
			finally
			{
				_inUpdateLayout = false;
			}
		}

		protected virtual void OnUpdateLayout()
		{
		}

		#endregion

		#region Theme

		private void CreatePropHelper(ITheme theme)
		{
			_propHelper = new ThemePropHelper(this, theme, ClassType, _subClassIdValue);
			if (_pendingThemeProp != null)
			{
				XPathNavigator node = _pendingThemeProp;
				_pendingThemeProp = null;
				_propHelper.Load(node);
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual ITheme Theme
		{
			get
			{
				if (_propHelper != null)
				{
					return _propHelper.Theme;
				}

				if (_parent != null)
				{
					return _parent.Theme;
				}

				return (_mainWindow != null && _mainWindow != this) ? _mainWindow.Theme : null;
			}
			set
			{
				if (value == null)
				{
					return;
				}

				if (_propHelper == null)
				{
					CreatePropHelper(value);
				}
				else if (_propHelper.Theme != value)
				{
					_propHelper.Theme = value;
				}
				else
				{
					return;
				}

				ThemePropUpdated();
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual ThemeClassType ClassType => ThemeClassType.Window;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual ThemeSubClassIdRef SubClassId
		{
			get => _propHelper != null ? _propHelper.SubClassId : new ThemeSubClassIdRef(Theme, ClassType, _subClassIdValue);
			set
			{
				_subClassIdValue = value.SubClassId;
				if (_propHelper != null)
				{
					_propHelper.SubClassId = value;
				}
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public ThemePropHelper ThemePropHelper => GetThemePropHelper();

		public virtual ThemePropHelper GetThemePropHelper() => _propHelper;

		/// <summary>Called by the theme helper when a theme value changed.</summary>
		public void ThemePropUpdated()
		{
			PendLayout();
			Invalidate();
		}

		/// <summary>The parent's theme subclass changed; the base only redraws.</summary>
		public virtual void ParentSubClassIdChanged()
		{
			Invalidate();
		}

		public virtual ThemeEnumRef<ShapeType> Shape
		{
			get => _propHelper != null ? _propHelper.Shape : new ThemeEnumRef<ShapeType>(null, ShapeType.Rectangle);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.Shape = value;
				}
			}
		}

		public ThemeColorRef BgColor
		{
			get => _propHelper != null ? _propHelper.BgColor : new ThemeColorRef(null, null, 0, Color.White);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BgColor = value;
				}
			}
		}

		public ThemeEnumRef<ThemeGradient> BgGradient
		{
			get => _propHelper != null ? _propHelper.BgGradient : new ThemeEnumRef<ThemeGradient>(null, ThemeGradient.None);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BgGradient = value;
				}
			}
		}

		public ThemeColorRef BgGradientColor
		{
			get => _propHelper != null ? _propHelper.BgGradientColor : new ThemeColorRef(null, null, 0, Color.White);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BgGradientColor = value;
				}
			}
		}

		public ThemeColorRef BorderColor
		{
			get => _propHelper != null ? _propHelper.BorderColor : new ThemeColorRef(null, null, 0, Color.Black);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BorderColor = value;
				}
			}
		}

		public virtual ThemeIntRef BorderWidth
		{
			get => _propHelper != null ? _propHelper.BorderWidth : new ThemeIntRef(null, 1);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BorderWidth = value;
				}
			}
		}

		public ThemeEnumRef<ThemeLineStyle> BorderStyle
		{
			get => _propHelper != null ? _propHelper.BorderStyle : new ThemeEnumRef<ThemeLineStyle>(null, ThemeLineStyle.Solid);
			set
			{
				if (_propHelper != null)
				{
					_propHelper.BorderStyle = value;
				}
			}
		}

		// The Property* members are what the property panel and scripts read and write.

		public virtual ThemeEnumRef<ShapeType> PropertyShape
		{
			get => Shape;
			set => Shape = value;
		}

		public Color PropertyColor
		{
			get => BgColor.CurVal;
			set => BgColor = value;
		}

		public Color PropertyBorderColor
		{
			get => BorderColor.CurVal;
			set => BorderColor = value;
		}

		public ThemeIntRef PropertyBorderWidth
		{
			get => BorderWidth;
			set => BorderWidth = value;
		}

		#endregion

		#region Background image

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual AtomImage BackgroundAtomImage => _bkgImage;

		public SymbolReference GetBkgImage(AtomImageType type) => _bkgImage?.GetSymbolRef(type);

		public void SetBkgImage(AtomImageType type, SymbolReference symbolRef)
		{
			_bkgImage ??= new AtomImage();
			_bkgImage.SetSymbolRef(type, symbolRef);
			Invalidate();
		}

		public SymbolReference BkgImage
		{
			get => GetBkgImage(AtomImageType.Normal);
			set => SetBkgImage(AtomImageType.Normal, value);
		}

		public SymbolReference BkgImagePressed
		{
			get => GetBkgImage(AtomImageType.Pressed);
			set => SetBkgImage(AtomImageType.Pressed, value);
		}

		public SymbolReference BkgImageHot
		{
			get => GetBkgImage(AtomImageType.Hot);
			set => SetBkgImage(AtomImageType.Hot, value);
		}

		public AtomImageWrap BkgImageWrap
		{
			get => _bkgImage != null ? _bkgImage.ImageWrap : AtomImageWrap.Stretch;
			set
			{
				_bkgImage ??= new AtomImage();
				_bkgImage.ImageWrap = value;
				Invalidate();
			}
		}

		/// <summary>Native size of the atom's image; the base uses its background image.</summary>
		public virtual Size GetImageSize()
		{
			SymbolReference symbolRef = GetBkgImage(AtomImageType.Normal);
			return symbolRef != null ? new Size(symbolRef.NativeWidth, symbolRef.NativeHeight) : Size.Empty;
		}

		#endregion

		#region Text style

		/// <summary>The text formatting the theme gives this atom.</summary>
		public virtual TextFormatting GetTextFormattingStyle()
		{
			if (_propHelper != null)
			{
				return _propHelper.GetTextFormatting();
			}

			TextFormatting format = Theme?.DefaultTextFormatting;
			return format != null ? new TextFormatting(format) : null;
		}

		public virtual FontDescr Font
		{
			get => GetTextFormattingStyle()?.FontDescr;
			set
			{
				if (value == null || _propHelper == null)
				{
					return;
				}

				_propHelper.FontFamily = value.Name;
				_propHelper.FontSize = (int)Math.Round(value.PtSize);
				_propHelper.FontStyle = value.Style;
			}
		}

		public virtual Color TextColor
		{
			get => GetTextFormattingStyle()?.TheColor ?? Color.Black;
			set
			{
				if (_propHelper != null)
				{
					_propHelper.FontColor = value;
				}
			}
		}

		public virtual Color TextBackgroundColor
		{
			get => GetTextFormattingStyle()?.BackgroundColor ?? Color.Transparent;
			set
			{
				if (_propHelper != null)
				{
					_propHelper.FontBgColor = value;
				}
			}
		}

		/// <summary>Stores the atom's current font and text colours as its theme text values.</summary>
		protected void SetThemePropTextProps()
		{
			if (_propHelper == null)
			{
				return;
			}

			FontDescr font = Font;
			if (font != null)
			{
				_propHelper.FontFamily = font.Name;
				_propHelper.FontSize = (int)Math.Round(font.PtSize);
				_propHelper.FontStyle = font.Style;
			}
			_propHelper.FontColor = TextColor;
			_propHelper.FontBgColor = TextBackgroundColor;
		}

		public virtual FontDescr PropertyFont
		{
			get => Font;
			set => Font = value;
		}

		public virtual Color PropertyTextColor
		{
			get => TextColor;
			set => TextColor = value;
		}

		public virtual Color PropertyTextBackgroundColor
		{
			get => TextBackgroundColor;
			set => TextBackgroundColor = value;
		}

		public virtual HorizontalJust PropertyHorzJust
		{
			get => HorizontalJust.Center;
			set { }
		}

		public virtual VerticalJust PropertyVertJust
		{
			get => VerticalJust.Center;
			set { }
		}

		public virtual int PropertyLineLeading
		{
			get => 0;
			set { }
		}

		public virtual SmartSymLayout SymbolLayout
		{
			get => SmartSymLayout.BottomCenter;
			set { }
		}

		public virtual bool MaintainAspect
		{
			get => true;
			set { }
		}

		/// <summary>Copies the atom's look so that it can be pasted onto another atom.</summary>
		public virtual AtomStyle CopyStyle()
		{
			AtomStyle style = new AtomStyle();
			style.ThemeClass = ClassType;
			style.ThemeSubClassId = SubClassId.SubClassId;
			style.ThemeProp = _propHelper != null ? (ThemeProp)_propHelper.Clone() : null;
			TextFormatting format = GetTextFormattingStyle();
			if (format != null)
			{
				style.Font = format.FontDescr;
				style.TextColor = format.TheColor;
				style.TextBackgroundColor = format.BackgroundColor;
			}
			return style;
		}

		/// <summary>Applies a copied style: theme values only between atoms of the same theme class.</summary>
		public virtual void OnPasteStyle(AtomStyle style)
		{
			if (style == null || style.ThemeClass != ClassType)
			{
				return;
			}

			if (style.ThemeSubClassId.HasValue)
			{
				SubClassId = style.ThemeSubClassId.Value;
			}

			if (style.ThemeProp != null && _propHelper != null)
			{
				_propHelper.Copy(style.ThemeProp);
				_propHelper.UpdateCurVal();
			}
		}

		public void PasteStyle(AtomStyle style)
		{
			OnPasteStyle(style);
			PendLayout();
			Invalidate();
		}

		#endregion
	}
}
