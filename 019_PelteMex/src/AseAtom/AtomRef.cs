/*
 * Exposes one screen object to the scripting action layer by wrapping an Atom and forwarding each
 * scripted property or method to it. Every wrapper holds its atom in _atom. Most visual setters
 * call Invalidate on that atom after changing it, while behaviour flags such as Locked or DragType
 * are written without one. Position reads and writes go through GetBoundingBoxPopupHack and
 * SetBoundingBoxPopupHack, so an atom parented directly to the MainWindow is handled in
 * coordinates of the current page. Speech and highlight actions pair context.StartWait with an
 * EndWait callback when the caller asks to wait. Atoms added by AddAtomToCurrentPage are flagged
 * Dynamic, and DeleteScreenObject only accepts atoms carrying that flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

using Common.Base.DataTypes;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.AtlasCore;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;

namespace PelteMex.AseAtom
{
	using Atom = PelteMex.Atom.Atom;

	/// <summary>
	/// Nearly every member dereferences _atom without a null check, so an instance must wrap a live
	/// atom. IsA, ToString, Save, DoCanConvertToType and CompareTo are the members that tolerate a
	/// null _atom.
	/// </summary>
	[ActionAttr(null, "this_DescriptionKey", ActionCategory.ScreenObjects)]
	public class AtomRef : AseSizePosType, IComparable
	{
		/// <summary>
		/// Chooses what GetText returns. ConvertTextType maps each value to a GetTextType and three
		/// include flags (format, code, speech), which GetAtomText passes to Atom.GetText.
		/// </summary>
		public enum ActionTextType
		{
			TextOnly,
			FormattedText,
			FormattedDocument,
			SpeechText,
			All
		}

		/// <summary>
		/// The wrapped object. Other AtomRef instances read this field directly in CopyStyle, the
		/// Parent setter, DeleteScreenObject and GetImageSize. CompareTo treats two wrappers as
		/// equal only when this reference is the same atom.
		/// </summary>
		public Atom _atom;

		/// <summary>
		/// Stores the atom as given; a null atom is accepted here, but most members will fail on
		/// it.
		/// </summary>
		public AtomRef(Atom atom) : base()
		{
			_atom = atom;
		}

		/// <summary>
		/// Ignores both the node and valStr and reports failure, so a wrapper is never rebuilt from
		/// XML by this method.
		/// </summary>
		public override bool Load(XPathNavigator node, string valStr)
		{
			return false;
		}

		/// <summary>
		/// Writes nothing to the writer itself. It hands back the atom's Name as a value of class
		/// System.String, or null when there is no atom, and returns true in both cases.
		/// </summary>
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			className = "System.String";
			valStr = this._atom == null ? null : _atom.Name;
			return true;
		}

		#region AtomRef Actions
		#region Properties
		/// <summary>
		/// Name reads and writes the atom's Name directly, with no Invalidate.
		/// </summary>
		public string Name
		{
			[ActionAttr(null, "GetName_DescriptionKey", ActionCategory.ScreenObjects)]
			[ActionParam(ActionParamType.ScreenObject, "GetName_object_desc")]
			get
			{
				return _atom.Name;
			}
			[ActionAttr(null, "SetName_DescriptionKey", ActionCategory.ScreenObjects)]
			[ActionParam(ActionParamType.ScreenObject, "SetName_object_desc")]
			[param: ActionParam("SetName_value_desc")]
			set
			{
				_atom.Name = value;
			}
		}

		/// <summary>
		/// LCLID forwards to the atom's property of the same name unchanged.
		/// </summary>
		public string LCLID
		{
			[ActionAttr(ActionFlags.PowerUser, "GetLCLID_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetLCLID_object_desc")]
			get
			{
				return _atom.LCLID;
			}
			[ActionAttr(ActionFlags.PowerUser, "SetLCLID_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetLCLID_object_desc")]
			[param: ActionParam("SetLCLID_value_desc")]
			set
			{
				_atom.LCLID = value;
			}
		}

		/// <summary>
		/// Hide, Show and the Hidden setter all write Visible first and then call Invalidate.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "Hide_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Hide_object_desc")]
		public void Hide()
		{
			_atom.Visible = false;
			_atom.Invalidate();
		}

		[ActionAttr(ActionFlags.Rubicon, "Show_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Show_object_desc")]
		public void Show()
		{
			_atom.Visible = true;
			_atom.Invalidate();
		}

		/// <summary>
		/// Hidden is the inverse of Visible: setting Hidden to true stores Visible = false, and
		/// reading it returns !Visible.
		/// </summary>
		public bool Hidden
		{
			[ActionAttr(null, "GetHidden_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetHidden_object_desc")]
			get
			{
				return !_atom.Visible;
			}
			[ActionAttr(ActionFlags.Rubicon, "SetHidden_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetHidden_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetHidden_value_desc")]
			set
			{
				_atom.Visible = !value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same as GetText(ActionTextType.TextOnly), which gives plain text with format, code and
		/// speech all excluded.
		/// </summary>
		[ActionAttr(null, "GetText1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetText1_object_desc")]
		public string GetText()
		{
			return GetText(ActionTextType.TextOnly);
		}

		/// <summary>
		/// Goes through the static GetAtomText, which returns null when the atom is null.
		/// </summary>
		[ActionAttr(null, "GetText2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetText2_object_desc")]
		public string GetText([ActionParam(ActionParamType.Enum, "GetText2_type_desc")] ActionTextType type)
		{
			return AtomRef.GetAtomText(_atom, type);
		}

		/// <summary>
		/// Defaults isUserText to false and the symbolate type to SymbolateType.Default, then uses
		/// the full overload, so Invalidate also follows here.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "SetText2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetText2_object_desc")]
		public void SetText([ActionParam("SetText2_text_desc")] string text)
		{
			this.SetText(text, false, SymbolateType.Default);
		}

		/// <summary>
		/// Passes all three arguments to the atom unchanged and invalidates afterwards.
		/// </summary>
		[ActionAttr(null, "SetText4_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetText4_object_desc")]
		public void SetText([ActionParam("SetText4_text_desc")] string text, [ActionParam(ActionParamType.Bool, "SetText4_isUserText_desc")] bool isUserText, [ActionParam(ActionParamType.Enum, "SetText4_symbolateType_desc")] SymbolateType symbolateType)
		{
			_atom.SetText(text, isUserText, symbolateType);
			_atom.Invalidate();
		}

		/// <summary>
		/// Static so that value may name either a symbol or a screen object. A valid symbol
		/// reference wins, and its NativeSize is returned. Otherwise the string is converted to an
		/// AtomRef through the context and that atom's image size is used. If neither resolves, an
		/// empty AseSize is returned. A name that is both a valid symbol and an object resolves as
		/// the symbol.
		/// </summary>
		[ActionAttr(null, "GetImageSize_DescriptionKey", ActionCategory.Symbol | ActionCategory.ScreenObjects)]
		public static AseSize GetImageSize(AtomContext context, [ActionParam(ActionParamType.ScreenObject, "GetImageSize_object_desc")] string value)
		{
			SymbolReference sr = AtomSymbolRef.GetSymbolRef(context.MainWindow.MediaManager, value);
			if (SymbolReference.IsValid(sr))
			{
				return new AseSize(sr.NativeSize);
			}

			AtomRef atomRef = (AtomRef)context.ConvertType(value, typeof(string), false, typeof(AtomRef));
			if (atomRef != null)
			{
				return new AseSize(atomRef._atom.GetImageSize());
			}

			return new AseSize();
		}

		/// <summary>
		/// Returns the Identifier of the symbol reference for the given image type, or null when
		/// the atom returns no reference for that type.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "GetBackgroundImage2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetBackgroundImage2_object_desc")]
		public string GetBackgroundImage([ActionParam(ActionParamType.Enum, "GetBackgroundImage2_type_desc")] AtomImageType type)
		{
			SymbolReference symRef = _atom.GetBkgImage(type);
			if (symRef == null)
			{
				return null;
			}
			return symRef.Identifier;
		}

		/// <summary>
		/// Resolves imageId through the main window's MediaManager with the same
		/// AtomSymbolRef.GetSymbolRef lookup that GetImageSize uses. Unlike most visual setters, it
		/// does not call Invalidate.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "SetBackgroundImage2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetBackgroundImage2_object_desc")]
		public void SetBackgroundImage([ActionParam(ActionParamType.Enum, "SetBackgroundImage2_type_desc")] AtomImageType type, [ActionParam(ActionParamType.Symbol, "SetBackgroundImage2_type_desc")] string imageId)
		{
			_atom.SetBkgImage(type, AtomSymbolRef.GetSymbolRef(_atom.MainWindow.MediaManager, imageId));
		}

		/// <summary>
		/// Forwards to BkgImageWrap in both directions; the setter does not invalidate.
		/// </summary>
		public AtomImageWrap BackgroundImageWrap
		{
			[ActionAttr(ActionFlags.PowerUser, "GetBackgroundImageWrap_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetBackgroundImageWrape_object_desc")]
			get
			{
				return _atom.BkgImageWrap;
			}
			[ActionAttr(ActionFlags.PowerUser, "SetBackgroundImageWrap_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetBackgroundImageWrap_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetBackgroundImageWrap_value_desc")]
			set
			{
				_atom.BkgImageWrap = value;
			}
		}

		/// <summary>
		/// Symbol is the string held in PropertySymbol; the setter invalidates after the change.
		/// </summary>
		[ActionAttr(ActionCategory.Symbol | ActionCategory.ScreenObjects)]
		public string Symbol
		{
			[ActionAttr(null, "GetSymbol_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbol_object_desc")]
			get
			{
				return _atom.PropertySymbol;
			}
			[ActionAttr(ActionFlags.Rubicon, "SetSymbol_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbol_object_desc")]
			[param: ActionParam(ActionParamType.Symbol, "SetSymbol_value_desc")]
			set
			{
				_atom.PropertySymbol = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// SymbolLayout forwards to the atom's SymbolLayout, and the setter invalidates.
		/// </summary>
		public SmartSymLayout SymbolLayout
		{
			[ActionAttr(null, "GetSymbolLayout_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolLayout_object_desc")]
			get
			{
				return _atom.SymbolLayout;
			}
			[ActionAttr(null, "SetSymbolLayout_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolLayout_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSymbolLayout_value_desc")]
			set
			{
				_atom.SymbolLayout = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter builds a new AseFont around PropertyFont on each read.
		/// </summary>
		public AseFont Font
		{
			[ActionAttr(null, "GetFont_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFont_object_desc")]
			get
			{
				return new AseFont(_atom.PropertyFont);
			}
			// Support is checked against the passed font's face, or against null when no font is
			// passed; if unsupported the atom is left untouched. Otherwise FontDescriptor is
			// stored and the atom is invalidated.
			[ActionAttr(null, "SetFont_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFont_object_desc")]
			[param: ActionParam("SetFont_value_desc")]
			set
			{
				if (!AseType.IsActionSupported(value == null ? null : value.FontFace, "Font"))
				{
					return;
				}

				_atom.PropertyFont = value.FontDescriptor;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Reads as an empty string, not null, when the atom has no font.
		/// </summary>
		public override string FontFace
		{
			[ActionAttr(null, "GetFontFace_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontFace_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return "";
				}

				return font.Name;
			}
			// Returns early when the action is unsupported or the atom has no font, because there
			// is then no size or style to carry over. The new descriptor keeps PtSize and Style,
			// so a 12 pt bold font renamed to "Verdana" stays 12 pt bold.
			[ActionAttr(null, "SetFontFace_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontFace_object_desc")]
			[param: ActionParam("SetFontFace_value_desc")]
			set
			{
				if (!AseType.IsActionSupported(value, "FontFace"))
				{
					return;
				}

				FontDescr font = this._atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				FontDescr newFont = new FontDescr(value, font.PtSize, font.Style);
				_atom.PropertyFont = newFont;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter truncates through an int cast, so a 10.5 pt font reads as 10. It reads 0 when
		/// there is no font.
		/// </summary>
		public override double FontSize
		{
			[ActionAttr(null, "GetFontSize_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontSize_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return 0;
				}

				return (int)font.PtSize;
			}
			// Unlike FontFace, there is no support check here. With no font the value is dropped;
			// otherwise it is cast to float without rounding, and the name and style are kept.
			[ActionAttr(null, "SetFontSize_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontSize_object_desc")]
			[param: ActionParam("SetFontSize_value_desc")]
			set
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				FontDescr newFont = new FontDescr(font.Name, (float)value, font.Style);
				_atom.PropertyFont = newFont;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Reads false when no font is set.
		/// </summary>
		public override bool FontBold
		{
			[ActionAttr(null, "GetFontBold_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontBold_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return false;
				}

				return font.GetStyleAttribute(AtomFontStyle.Bold);
			}
			// Builds a copy of the descriptor before SetStyleAttribute, so the instance read from
			// PropertyFont is not modified in place. The copy is then assigned back, and the atom
			// is invalidated. Italic, Underline and Strikethrough follow the same steps.
			[ActionAttr(null, "SetFontBold_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontBold_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetFontBold_value_desc")]
			set
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				font = new FontDescr(font.Name, font.PtSize, font.Style);

				font.SetStyleAttribute(AtomFontStyle.Bold, value);

				_atom.PropertyFont = font;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same copy-then-set pattern as FontBold, applied to AtomFontStyle.Italic.
		/// </summary>
		public override bool FontItalic
		{
			[ActionAttr(null, "GetFontItalic_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontItalic_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return false;
				}

				return font.GetStyleAttribute(AtomFontStyle.Italic);
			}
			[ActionAttr(null, "SetFontItalic_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontItalic_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetFontItalic_value_desc")]
			set
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				font = new FontDescr(font.Name, font.PtSize, font.Style);

				font.SetStyleAttribute(AtomFontStyle.Italic, value);

				_atom.PropertyFont = font;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same copy-then-set pattern as FontBold, applied to AtomFontStyle.Underline.
		/// </summary>
		public override bool FontUnderline
		{
			[ActionAttr(null, "GetFontUnderline_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontUnderline_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return false;
				}

				return font.GetStyleAttribute(AtomFontStyle.Underline);
			}
			[ActionAttr(null, "SetFontUnderline_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontUnderline_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetFontUnderline_value_desc")]
			set
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				font = new FontDescr(font.Name, font.PtSize, font.Style);

				font.SetStyleAttribute(AtomFontStyle.Underline, value);

				_atom.PropertyFont = font;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same copy-then-set pattern as FontBold, applied to AtomFontStyle.Strikethrough.
		/// </summary>
		public override bool FontStrikethrough
		{
			[ActionAttr(null, "GetFontStrikethrough_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetFontStrikethrough_object_desc")]
			get
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return false;
				}

				return font.GetStyleAttribute(AtomFontStyle.Strikethrough);
			}
			[ActionAttr(null, "SetFontStrikethrough_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetFontStrikethrough_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetFontStrikethrough_value_desc")]
			set
			{
				FontDescr font = _atom.PropertyFont;

				if (font == null)
				{
					return;
				}

				font = new FontDescr(font.Name, font.PtSize, font.Style);

				font.SetStyleAttribute(AtomFontStyle.Strikethrough, value);

				_atom.PropertyFont = font;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The MaintainAspect setter invalidates after the change, unlike the flag setters that
		/// follow.
		/// </summary>
		public bool MaintainAspect
		{
			[ActionAttr(null, "GetMaintainAspect_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetMaintainAspect_object_desc")]
			get
			{
				return _atom.MaintainAspect;
			}
			[ActionAttr(null, "SetMaintainAspect_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetMaintainAspect_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetMaintainAspect_value_desc")]
			set
			{
				_atom.MaintainAspect = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// DragType, IsTarget, Locked, Selectable and Scannable write straight to the atom without
		/// calling Invalidate.
		/// </summary>
		public MovableObjectType DragType
		{
			[ActionAttr(null, "GetDragType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetDragType_object_desc")]
			get
			{
				return _atom.DragType;
			}
			[ActionAttr(null, "SetDragType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetDragType_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetDragType_value_desc")]
			set
			{
				_atom.DragType = value;
			}
		}

		public bool IsTarget
		{
			[ActionAttr(null, "GetIsTarget_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetIsTarget_object_desc")]
			get
			{
				return _atom.IsTarget;
			}
			[ActionAttr(null, "SetIsTarget_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetIsTarget_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetIsTarget_value_desc")]
			set
			{
				_atom.IsTarget = value;
			}
		}

		public bool Locked
		{
			[ActionAttr(null, "GetLocked_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetLocked_object_desc")]
			get
			{
				return _atom.Locked;
			}
			[ActionAttr(null, "SetLocked_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetLocked_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetLocked_value_desc")]
			set
			{
				_atom.Locked = value;
			}
		}

		public bool Selectable
		{
			[ActionAttr(null, "GetSelectable_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSelectable_object_desc")]
			get
			{
				return _atom.Selectable;
			}
			[ActionAttr(null, "SetSelectable_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSelectable_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetSelectable_value_desc")]
			set
			{
				_atom.Selectable = value;
			}
		}

		public bool Scannable
		{
			[ActionAttr(ActionFlags.PowerUser, "GetScannable_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetScannable_object_desc")]
			get
			{
				return _atom.Scannable;
			}
			[ActionAttr(ActionFlags.PowerUser, "SetScannable_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetScannable_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetScannable_value_desc")]
			set
			{
				_atom.Scannable = value;
			}
		}

		/// <summary>
		/// Maps to the atom's ClientMargin; the setter does not invalidate.
		/// </summary>
		public int Margin
		{
			[ActionAttr(null, "GetMargin_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetMargin_object_desc")]
			get
			{
				return _atom.ClientMargin;
			}
			[ActionAttr(null, "SetMargin_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetMargin_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetMargin_value_desc")]
			set
			{
				_atom.ClientMargin = value;
			}
		}

		/// <summary>
		/// The getter reads the AtomOpen value only while HasChildren is true, and reports None
		/// otherwise. The setter tests the type with is AtomOpen instead, so a container without
		/// children accepts a value but reads None until it gains a child. Non-container atoms
		/// ignore the setter.
		/// </summary>
		public ThemeClipContent ClipContentType
		{
			[ActionAttr(null, "GetClipContentType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetClipContentType_object_desc")]
			get
			{
				if (_atom.HasChildren)
				{
					return ((AtomOpen)_atom).ClipContent;
				}
				else
				{
					return ThemeClipContent.None;
				}
			}
			[ActionAttr(null, "SetClipContentType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetClipContentType_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetClipContentType_value_desc")]
			set
			{
				if (_atom is AtomOpen)
				{
					((AtomOpen)_atom).ClipContent = value;
					_atom.Invalidate();
				}
			}
		}

		/// <summary>
		/// Follows the same rules as ClipContentType: FreeForm is reported when there are no
		/// children, and non-containers ignore the setter.
		/// </summary>
		public AtomLayoutType LayoutType
		{
			[ActionAttr(null, "GetLayoutType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetLayoutType_object_desc")]
			get
			{
				if (_atom.HasChildren)
				{
					return ((AtomOpen)_atom).LayoutType;
				}
				else
				{
					return AtomLayoutType.FreeForm;
				}
			}
			[ActionAttr(null, "SetLayoutType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetLayoutType_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetLayoutType_value_desc")]
			set
			{
				if (_atom is AtomOpen)
				{
					((AtomOpen)_atom).LayoutType = value;
					_atom.Invalidate();
				}
			}
		}

		/// <summary>
		/// Maps to TargetScanType, and the setter invalidates.
		/// </summary>
		public AtomTargetScanType TargetScanning
		{
			[ActionAttr(null, "GetTargetScanning_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetTargetScanning_object_desc")]
			get
			{
				return _atom.TargetScanType;
			}
			[ActionAttr(null, "SetTargetScanning_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetTargetScanning_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetTargetScanning_value_desc")]
			set
			{
				_atom.TargetScanType = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Virtual so derived wrappers can redirect it. The getter wraps PropertyTextColor in a new
		/// AseColor, and the setter stores the passed value's _color field.
		/// </summary>
		public virtual AseColor TextColor
		{
			[ActionAttr(null, "GetTextColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetTextColor_object_desc")]
			get
			{
				return new AseColor(_atom.PropertyTextColor);
			}
			[ActionAttr(ActionFlags.Rubicon, "SetTextColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetTextColor_object_desc")]
			[param: ActionParam(ActionParamType.Color, "SetTextColor_value_desc")]
			set
			{
				_atom.PropertyTextColor = value._color;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Follows the TextColor pattern, using PropertyTextBackgroundColor.
		/// </summary>
		public virtual AseColor TextBackgroundColor
		{
			[ActionAttr(null, "GetTextBackgroundColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetTextBackgroundColor_object_desc")]
			get
			{
				return new AseColor(_atom.PropertyTextBackgroundColor);
			}
			[ActionAttr(null, "SetTextBackgroundColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetTextBackgroundColor_object_desc")]
			[param: ActionParam(ActionParamType.Color, "SetTextBackgroundColor_value_desc")]
			set
			{
				_atom.PropertyTextBackgroundColor = value._color;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Maps to PropertyHorzJust, and the setter invalidates.
		/// </summary>
		public virtual HorizontalJust HorizontalJustification
		{
			[ActionAttr(null, "GetHorizontalJustification_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetHorizontalJustification_object_desc")]
			get
			{
				return _atom.PropertyHorzJust;
			}
			[ActionAttr(null, "SetHorizontalJustification_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetHorizontalJustification_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetHorizontalJustification_DescriptionKey")]
			set
			{
				_atom.PropertyHorzJust = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Maps to PropertyVertJust, and the setter invalidates.
		/// </summary>
		public virtual VerticalJust VerticalJustification
		{
			[ActionAttr(null, "GetVerticalJustification_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetVerticalJustification_object_desc")]
			get
			{
				return _atom.PropertyVertJust;
			}
			[ActionAttr(null, "SetVerticalJustification_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetVerticalJustification_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetVerticalJustification_DescriptionKey")]
			set
			{
				_atom.PropertyVertJust = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Overrides the base colour property with the atom's PropertyColor, converting through
		/// AseColor and its _color field.
		/// </summary>
		public override AseColor Color
		{
			[ActionAttr(null, "GetColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetColor_object_desc")]
			get
			{
				return new AseColor(_atom.PropertyColor);
			}
			[ActionAttr(ActionFlags.Rubicon, "SetColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetColor_object_desc")]
			[param: ActionParam(ActionParamType.Color, "SetColor_value_desc")]
			set
			{
				_atom.PropertyColor = value._color;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same conversion as Color, applied to PropertyBorderColor.
		/// </summary>
		public override AseColor BorderColor
		{
			[ActionAttr(null, "GetBorderColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetBorderColor_object_desc")]
			get
			{
				return new AseColor(_atom.PropertyBorderColor);
			}
			[ActionAttr(ActionFlags.Rubicon, "SetBorderColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetBorderColor_object_desc")]
			[param: ActionParam(ActionParamType.Color, "SetBorderColor_value_desc")]
			set
			{
				_atom.PropertyBorderColor = value._color;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter reads CurVal from PropertyBorderWidth, while the setter assigns a plain int
		/// to that property.
		/// </summary>
		public override int BorderWidth
		{
			[ActionAttr(null, "GetBorderWidth_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetBorderWidth_object_desc")]
			get
			{
				return _atom.PropertyBorderWidth.CurVal;
			}
			[ActionAttr(null, "SetBorderWidth_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetBorderWidth_object_desc")]
			[param: ActionParam("SetBorderWidth_value_desc")]
			set
			{
				_atom.PropertyBorderWidth = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter returns the explicitly set shape, or Rectangle when none is set (see
		/// ShapeToEnum). The setter wraps the value through EnumToShape.
		/// </summary>
		public ShapeType Shape
		{
			[ActionAttr(null, "GetShape_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetShape_object_desc")]
			get
			{
				return ShapeToEnum(this._atom);
			}
			[ActionAttr(null, "SetShape_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetShape_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetShape_value_desc")]
			set
			{
				_atom.PropertyShape = this.EnumToShape(value);
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Same scheme as Shape, with ThemeGradient.None as the fallback when no gradient is set.
		/// </summary>
		public ThemeGradient Gradient
		{
			[ActionAttr(null, "GetGradient_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGradient_object_desc")]
			get
			{
				return this.GradientToEnum(this._atom);
			}
			[ActionAttr(null, "SetGradient_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGradient_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetGradient_value_desc")]
			set
			{
				_atom.BgGradient = this.EnumToGradient(value);
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter wraps BgGradientColor in an AseColor, and the setter stores the value's
		/// _color.
		/// </summary>
		public AseColor GradientColor
		{
			[ActionAttr(null, "GetGradientColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGradientColor_object_desc")]
			get
			{
				return new AseColor(_atom.BgGradientColor);
			}
			[ActionAttr(null, "SetGradientColor_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGradientColor_object_desc")]
			[param: ActionParam(ActionParamType.Color, "SetGradientColor_value_desc")]
			set
			{
				_atom.BgGradientColor = value._color;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Only values within MinSymbolHeight..MaxSymbolHeight inclusive are stored; anything
		/// outside is silently dropped. Invalidate runs in either case.
		/// </summary>
		public int SymbolateHeight
		{
			[ActionAttr(null, "GetSymbolateHeight_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolateHeight_object_desc")]
			get
			{
				return _atom.PropertySymbolateHgt;
			}
			[ActionAttr(null, "SetSymbolateHeight_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolateHeight_object_desc")]
			[param: ActionParam("SetSymbolateHeight_value_desc")]
			set
			{
				if (value >= SymbolateProperties.MinSymbolHeight && value <= SymbolateProperties.MaxSymbolHeight)
				{
					_atom.PropertySymbolateHgt = value;
				}
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Maps to PropertySymbolateLoc, and the setter invalidates.
		/// </summary>
		public SymbolateLocation SymbolateLoc
		{
			[ActionAttr(null, "GetSymbolateLoc_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolateLoc_object_desc")]
			get
			{
				return _atom.PropertySymbolateLoc;
			}
			[ActionAttr(null, "SetSymbolateLoc_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolateLoc_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSymbolateLoc_value_desc")]
			set
			{
				_atom.PropertySymbolateLoc = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The setter first checks support for the action name "SymbolateWhat" with a null value,
		/// and leaves the atom untouched if that fails.
		/// </summary>
		public SymbolateWordType SymbolateWhat
		{
			[ActionAttr(null, "GetSymbolateWhat_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolateWhat_object_desc")]
			get
			{
				return _atom.PropertySymbolateWhat;
			}
			[ActionAttr(null, "SetSymbolateWhat_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolateWhat_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSymbolateWhat_value_desc")]
			set
			{
				if (!AseType.IsActionSupported(null, "SymbolateWhat"))
				{
					return;
				}

				_atom.PropertySymbolateWhat = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The getter wraps the atom's word list in a new AseListVar. The setter is gated like
		/// SymbolateWhat, converts the list with ToStringList (dropping non-string entries) and
		/// does not invalidate.
		/// </summary>
		public AseListVar SymbolateWords
		{
			[ActionAttr(null, "GetSymbolateWords_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSymbolateWords_object_desc")]
			get
			{
				return new AseListVar(_atom.PropertySymbolateWords);
			}
			[ActionAttr(null, "SetSymbolateWords_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSymbolateWords_object_desc")]
			[param: ActionParam("SetSymbolateWords_value_desc")]
			set
			{
				if (!AseType.IsActionSupported(null, "SymbolateWords"))
				{
					return;
				}

				this._atom.PropertySymbolateWords = this.ToStringList(value);
			}
		}

		/// <summary>
		/// Negative values are clamped to 0 before storing: -3 is stored as 0, while 4 is stored as
		/// 4.
		/// </summary>
		public int LineLeading
		{
			[ActionAttr(null, "GetLineLeading_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetLineLeading_object_desc")]
			get
			{
				return _atom.PropertyLineLeading;
			}
			[ActionAttr(null, "SetLineLeading_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetLineLeading_object_desc")]
			[param: ActionParam("SetLineLeading_value_desc")]
			set
			{
				if (value < 0)
				{
					value = 0;
				}

				this._atom.PropertyLineLeading = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// The base wrapper has no selection type: the getter always returns None and the setter
		/// discards its value. It is virtual so derived wrappers can supply real behaviour.
		/// </summary>
		[ActionAttr(ActionCategory.Symbol | ActionCategory.Label)]
		public virtual AtomCommandType SelectionType
		{
			[ActionAttr(null, "GetSelectionType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetSelectionType_object_desc")]
			get
			{
				return AtomCommandType.None;
			}
			[ActionAttr(null, "SetSelectionType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetSelectionType_object_desc")]
			[param: ActionParam(ActionParamType.Enum, "SetSelectionType_value_desc")]
			set
			{
			}
		}

		#endregion Properties
		#region Methods

		/// <summary>
		/// A null source is ignored. The style is captured from the source atom as an AtomStyle and
		/// pasted onto this atom; no Invalidate is called here.
		/// </summary>
		[ActionAttr(null, "CopyStyle_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "CopyStyle_object_desc")]
		public void CopyStyle([ActionParam(ActionParamType.ScreenObject, "CopyStyle_fromObject_desc")] AtomRef fromObject)
		{
			if (fromObject == null)
			{
				return;
			}

			AtomStyle style = fromObject._atom.CopyStyle();
			_atom.PasteStyle(style);
		}

		/// <summary>
		/// Asks the atom to symbolate all of its text, passing true to DoSymbolateAll.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "SymbolateAll_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SymbolateAll_object_desc")]
		public void SymbolateAll()
		{
			_atom.DoSymbolateAll(true);
		}

		/// <summary>
		/// Counterpart of SymbolateAll, passing true to DoDesymbolateAll.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "DesymbolateAll_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "DesymbolateAll_object_desc")]
		public void DesymbolateAll()
		{
			_atom.DoDesymbolateAll(true);
		}

		/// <summary>
		/// Passes 0 as the line count to the atom's DoesTheTextFit.
		/// </summary>
		[ActionAttr(null, "DoesTheTextFit_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "DoesTheTextFit_object_desc")]
		public bool DoesTheTextFit()
		{
			return _atom.DoesTheTextFit(0);
		}

		/// <summary>
		/// Passes the script's line count to the atom unchanged.
		/// </summary>
		[ActionAttr(null, "DoesTheTextFit1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "DoesTheTextFit_object_desc")]
		public bool DoesTheTextFit([ActionParam("DoesTheTextFit_InSoManyLines")] int inSoManyLines)
		{
			return this._atom.DoesTheTextFit(inSoManyLines);
		}

		/// <summary>
		/// Static form that speaks the Message of context.ThisObject's atom rather than a passed
		/// object, and never waits.
		/// </summary>
		[ActionAttr("SpeakMessage", "SpeakMessageOnThis_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		public static void SpeakMessageOnThis(AtomContext context)
		{
			SpeakMessage(context, context.ThisObject._atom, false);
		}

		/// <summary>
		/// Speaks this atom's Message without waiting.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "SpeakMessage1_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		[ActionParam(ActionParamType.ScreenObject, "SpeakMessage1_object_desc")]
		public void SpeakMessage(AtomContext context)
		{
			SpeakMessage(context, _atom, false);
		}

		/// <summary>
		/// Speaks this atom's Message; when wait is true, the script wait ends only when the
		/// sound-finished callback runs.
		/// </summary>
		[ActionAttr(ActionFlags.PowerUser, "SpeakMessage2_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		[ActionParam(ActionParamType.ScreenObject, "SpeakMessage2_object_desc")]
		public void SpeakMessage(AtomContext context, [ActionParam(ActionParamType.Bool, "SpeakMessage2_wait_desc")] bool wait)
		{
			SpeakMessage(context, _atom, wait);
		}

		/// <summary>
		/// Static form that speaks context.ThisObject's atom through SpeakText (the atom's own
		/// speech) rather than its Message, and never waits.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "SpeakLabel", "SpeakLabelOnThis_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		public static void SpeakLabelOnThis(AtomContext context)
		{
			SpeakText(context, context.ThisObject._atom, false);
		}

		/// <summary>
		/// Uses the atom's own SpeakText without waiting, unlike SpeakMessage, which reads the
		/// Message string.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "SpeakLabel1_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		[ActionParam(ActionParamType.ScreenObject, "SpeakLabel1_object_desc")]
		public void SpeakLabel(AtomContext context)
		{
			SpeakText(context, _atom, false);
		}

		/// <summary>
		/// Same as SpeakLabel(context), with an optional wait until speech finishes.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "SpeakLabel2_DescriptionKey", ActionCategory.ScreenObjects | ActionCategory.Speech)]
		[ActionParam(ActionParamType.ScreenObject, "SpeakLabel2_object_desc")]
		public void SpeakLabel(AtomContext context, [ActionParam(ActionParamType.Bool, "SpeakLabel2_wait_desc")] bool wait)
		{
			SpeakText(context, _atom, wait);
		}

		/// <summary>
		/// StartWait is called before speech starts and EndWait is passed as the finish callback,
		/// so a callback that fires quickly cannot end a wait that has not begun yet. When wait is
		/// false, a null callback is passed and the script continues at once.
		/// </summary>
		private static void SpeakText(AtomContext context, Atom atom, bool wait)
		{
			if (wait)
			{
				context.StartWait();
			}

			atom.SpeakText(wait ? new SoundFinishedCallback(context.EndWait) : null);
		}

		/// <summary>
		/// Speaks atom.Message through the main window's SoundManager, using its MediaManager. The
		/// wait handling matches SpeakText.
		/// </summary>
		private static void SpeakMessage(AtomContext context, Atom atom, bool wait)
		{
			if (wait)
			{
				context.StartWait();
			}

			context.MainWindow.SoundManager.ProcessAndSpeakText(
				context.MainWindow.MediaManager,
				atom.Message,
				true,
				null,
				wait ? new SoundFinishedCallback(context.EndWait) : null);
		}

		/// <summary>
		/// Uses the user's configured highlight type and does not wait.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "ReadAndHighlight1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(AtomContext context)
		{
			ReadAndHighlight(context, false);
		}

		/// <summary>
		/// Takes the highlight type from the app's SettingsCache.TextHighlightType, so the result
		/// follows the current setting rather than a script value.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(AtomContext context, [ActionParam(ActionParamType.Bool, "ReadAndHighlight_wait_desc")] bool wait)
		{
			TTSHighlightType type = _atom.AppMngr.SettingsCache.TextHighlightType;
			ReadAndHighlight(context, type, wait);
		}

		/// <summary>
		/// Uses the same StartWait/EndWait pairing as SpeakText around ReadAndHighlightYourText.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight3_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlightTypeWait_object_desc")]
		public void ReadAndHighlight(AtomContext context, [ActionParam(ActionParamType.Enum, "ReadAndHighlight_type_desc")] TTSHighlightType type, [ActionParam(ActionParamType.Bool, "ReadAndHighlight_wait_desc")] bool wait)
		{
			if (wait)
			{
				context.StartWait();
			}

			_atom.ReadAndHighlightYourText(type, wait ? new SoundFinishedCallback(context.EndWait) : null);
		}

		/// <summary>
		/// Delegates with wait set to false.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight4_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_type_desc")] TTSHighlightType type,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle1_desc")] TTSRangeHighlightType highlightStyle,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor1_desc")] AseColor highlightColor)
		{
			this.ReadAndHighlight(context, type, highlightStyle, highlightColor, false);
		}

		/// <summary>
		/// Passes a single range style and colour to the atom, with the usual wait pairing.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight5_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_type_desc")] TTSHighlightType type,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle1_desc")] TTSRangeHighlightType highlightStyle,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor1_desc")] AseColor highlightColor,
			[ActionParam(ActionParamType.Bool, "ReadAndHighlight_wait_desc")] bool wait)
		{
			if (wait)
			{
				context.StartWait();
			}

			_atom.ReadAndHighlightYourText(type, highlightStyle, highlightColor, wait ? new SoundFinishedCallback(context.EndWait) : null);
		}

		/// <summary>
		/// Delegates to the two-style overload with wait set to false.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight6_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_type_desc")] TTSHighlightType type,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle1_desc")] TTSRangeHighlightType highlightStyle1,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor1_desc")] AseColor highlightColor1,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle2_desc")] TTSRangeHighlightType highlightStyle2,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor2_desc")] AseColor highlightColor2)
		{
			this.ReadAndHighlight(context, type, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, false);
		}

		/// <summary>
		/// Passes both style and colour pairs to the atom in order, with the usual wait pairing.
		/// </summary>
		[ActionAttr(null, "ReadAndHighlight7_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "ReadAndHighlight_object_desc")]
		public void ReadAndHighlight(
			AtomContext context,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_type_desc")] TTSHighlightType type,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle1_desc")] TTSRangeHighlightType highlightStyle1,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor1_desc")] AseColor highlightColor1,
			[ActionParam(ActionParamType.Enum, "ReadAndHighlight_highlightStyle2_desc")] TTSRangeHighlightType highlightStyle2,
			[ActionParam(ActionParamType.Color, "ReadAndHighlight_highlightColor2_desc")] AseColor highlightColor2,
			[ActionParam(ActionParamType.Bool, "ReadAndHighlight_wait_desc")] bool wait)
		{
			if (wait)
			{
				context.StartWait();
			}

			_atom.ReadAndHighlightYourText(type, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, wait ? new SoundFinishedCallback(context.EndWait) : null);
		}

		/// <summary>
		/// Enable and Disable set Enabled and then invalidate, just as the Disabled setter does.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "Enable_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Enable_object_desc")]
		public void Enable()
		{
			_atom.Enabled = true;
			_atom.Invalidate();
		}
		
		[ActionAttr(ActionFlags.Rubicon, "Disable_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Disable_object_desc")]
		public void Disable()
		{
			_atom.Enabled = false;
			_atom.Invalidate();
		}

		/// <summary>
		/// Does nothing when the atom has no page. Otherwise it marks the page dirty and then calls
		/// Save on it.
		/// </summary>
		[ActionAttr(null, "SavePageOf_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SavePageOf_object_desc")]
		public void SavePageOf()
		{
			Page page = _atom.PageOf();
			if (page != null)
			{
				page.IsDirty = true;
				page.Save();
			}
		}

		/// <summary>
		/// Returns null when the atom has no page; otherwise it returns a new AtomPageRef on each
		/// call.
		/// </summary>
		[ActionAttr(null, "GetPageOf_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetPageOf_object_desc")]
		public AtomPageRef GetPageOf()
		{
			Page page = _atom.PageOf();
			if (page == null)
			{
				return null;
			}
			
			return new AtomPageRef(page);
		}

		/// <summary>
		/// Changes z-order within the atom's parent, then invalidates.
		/// </summary>
		[ActionAttr(null, "BringToFront_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "BringToFront_object_desc")]
		public void BringToFront()
		{
			_atom.BringToFront();
			_atom.Invalidate();
		}

		/// <summary>
		/// Mirror of BringToFront.
		/// </summary>
		[ActionAttr(null, "SendToBack_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SendToBack_object_desc")]
		public void SendToBack()
		{
			_atom.SendToBack();
			_atom.Invalidate();
		}

		/// <summary>
		/// Compares against GetType, so atoms of any class not listed there map to Unknown, and
		/// IsA(Unknown) is true for them.
		/// </summary>
		[ActionAttr(null, "IsA_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "IsA_object_desc")]
		public bool IsA([ActionParam(ActionParamType.Enum, "IsA_atomType_desc")] AseAtomType atomType)
		{
			if (_atom == null)
			{
				return false;
			}
		
			return GetType(_atom) == atomType;
		}

		public AtomRef Parent
		{
			[ActionAttr(null, "GetParent_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetParent_object_desc")]
			get
			{
				// A parentless atom yields null; otherwise the parent is wrapped through
				// AtomContext.AtomWrapper.
				Atom parent = _atom.Parent;
				if (parent == null)
				{
					return null;
				}
				
				return AtomContext.AtomWrapper(parent);
			}
			// Reparents only when the target is an AtomOpen, is not already the parent and has the
			// AcceptChildren capability; any other target is ignored without error.
			[ActionAttr(null, "SetParent_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetParent_object_desc")]
			[param: ActionParam(ActionParamType.ScreenObject, "SetParent_value_desc")]
			set
			{
				if (value._atom is AtomOpen && value._atom != _atom.Parent && ((AtomOpen)(value._atom)).HasCapability(Capability.AcceptChildren))
				{
					// The old parent is captured before reassignment so it can be invalidated
					// after the atom leaves it; the new parent is invalidated as well.
					AtomOpen oldParent = _atom.Parent;
					_atom.Parent = (AtomOpen)(value._atom);

					if (oldParent != null)
					{
						oldParent.Invalidate();
					}
					value._atom.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns null rather than an empty list when there are no children. Only children flagged
		/// Saveable or Dynamic are included (see GetChildList).
		/// </summary>
		public AseListVar Children
		{
			[ActionAttr(null, "GetChildren_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetChildren_object_desc")]
			get
			{
				List<AtomRef> childList = GetChildList(_atom);
				if (childList == null)
				{
					return null;
				}
				return new AseListVar(childList);
			}
		}

		/// <summary>
		/// Non-containers and containers without children return null without searching.
		/// </summary>
		[ActionAttr(null, "GetChildOf2_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetChildOf2_object_desc")]
		public AtomRef GetChildOf([ActionParam("GetChildOf2_name_desc")] string name)
		{
			AtomOpen atom = _atom as AtomOpen;
			if (atom == null || atom.Children == null || atom.Children.Count == 0)
			{
				return null;
			}

			Atom foundAtom = atom.ChildFind(name, null, false, true);

			if (foundAtom != null)
			{
				return AtomContext.AtomWrapper(foundAtom);
			}

			return null;
		}

		/// <summary>
		/// Adds a filter delegate that accepts a child only when GetType classifies it as the
		/// requested AseAtomType.
		/// </summary>
		[ActionAttr(null, "GetChildOf3_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetChildOf3_object_desc")]
		public AtomRef GetChildOf(
			[ActionParam("GetChildOf3_name_desc")] string name,
			[ActionParam(ActionParamType.Enum, "GetChildOf3_type_desc")] AseAtomType type)
		{
			AtomOpen atom = _atom as AtomOpen;
			if (atom == null || atom.Children == null || atom.Children.Count == 0)
			{
				return null;
			}

			Atom foundAtom = atom.ChildFind(
				name,
				null,
				true,
				delegate (Atom testAtom)
				{
					return GetType(testAtom) == type;
				},
				false,
				true);

			if (foundAtom != null)
			{
				return AtomContext.AtomWrapper(foundAtom);
			}

			return null;
		}

		/// <summary>
		/// Coordinates are truncated, not rounded: 10.9 becomes 10 and -0.5 becomes 0.
		/// Non-containers and misses return null.
		/// </summary>
		[ActionAttr(null, "GetChildAt_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetChildAt_object_desc")]
		public AtomRef GetChildAt([ActionParam("GetChildAt_x_desc")] double x, [ActionParam("GetChildAt_y_desc")] double y)
		{
			AtomOpen openAtom = _atom as AtomOpen;
			if (openAtom == null)
			{
				return null;
			}

			Atom childAtom = openAtom.GetActionChildAt((int)x, (int)y);
			if (childAtom == null)
			{
				return null;
			}

			return AtomContext.AtomWrapper(childAtom);
		}

		/// <summary>
		/// Inverse of Enabled; the setter invalidates.
		/// </summary>
		public bool Disabled
		{
			[ActionAttr(null, "GetDisabled_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetDisabled_object_desc")]
			get
			{
				return !_atom.Enabled;
			}
			[ActionAttr(ActionFlags.Rubicon, "SetDisabled_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetDisabled_object_desc")]
			[param: ActionParam(ActionParamType.Bool, "SetDisabled_value_desc")]
			set
			{
				_atom.Enabled = !value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// This is the string that SpeakMessage speaks.
		/// </summary>
		public string Message
		{
			[ActionAttr(ActionFlags.PowerUser, "GetMessage_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetMessage_object_desc")]
			get
			{
				return _atom.Message;
			}
			[ActionAttr(ActionFlags.PowerUser, "SetMessage_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetMessage_object_desc")]
			[param: ActionParam("SetMessage_value_desc")]
			set
			{
				_atom.Message = value;
			}
		}

		/// <summary>
		/// Maps to AudioCue, and the setter invalidates.
		/// </summary>
		public string AudioCue
		{
			[ActionAttr(null, "GetAudioCue_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetAudioCue_object_desc")]
			get
			{
				return _atom.AudioCue;
			}
			[ActionAttr(null, "SetAudioCue_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetAudioCue_object_desc")]
			[param: ActionParam("SetAudioCue_value_desc")]
			set
			{
				_atom.AudioCue = value;
				_atom.Invalidate();
			}
		}

		/// <summary>
		/// Maps to the atom's RowColAudioCue, and the setter invalidates.
		/// </summary>
		public string ScanRowAudioCue
		{
			[ActionAttr(null, "GetScanRowAudioCue_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetScanRowAudioCue_object_desc")]
			get
			{
				return _atom.RowColAudioCue;
			}
			[ActionAttr(null, "SetScanRowAudioCue_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetScanRowAudioCue_object_desc")]
			[param: ActionParam("SetScanRowAudioCue_value_desc")]
			set
			{
				_atom.RowColAudioCue = value;
				_atom.Invalidate();
			}
		}

		[ActionAttr(null, "SendEvent_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SendEvent_object_desc")]

		public void SendEvent([ActionParam(ActionParamType.Expression, "SendEvent_eventName_desc")] string eventName)
		{
			// Null or empty names are ignored.
			if (String.IsNullOrEmpty(eventName))
			{
				return;
			}

			// A name matching a ScriptEventType member (case-sensitive, names only, so "3" does
			// not match) is dispatched as that built-in event. Any other name goes out as a string
			// user event.
			if (Enum.IsDefined(typeof(ScriptEventType), eventName))
			{
				_atom.HandleEvent((ScriptEventType)Enum.Parse(typeof(ScriptEventType), eventName));
			}
			else
			{
				_atom.HandleEvent(eventName);
			}
		}

		/// <summary>
		/// Passes the name to the main window without checking it, so null or empty names are not
		/// filtered here as they are in SendEvent.
		/// </summary>
		[ActionAttr(null, "BroadcastEvent_DescriptionKey")]
		public static void BroadcastEvent(AtomContext context, [ActionParam(ActionParamType.Expression, "BroadcastEvent_eventName_desc")] string eventName)
		{
			context.MainWindow.HandleEvent(eventName);
		}

		/// <summary>
		/// Adds a new ScriptEvent to the atom's Events through Add; no existing event of the same
		/// name is looked for first.
		/// </summary>
		[ActionAttr(null, "AddEvent_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "AddEvent_object_desc")]
		public void AddEvent([ActionParam("AddEvent_eventName_desc")] string eventName, [ActionParam("AddEvent_script_desc")] string script)
		{
			ScriptEvents events = _atom.Events;
			ScriptEvent newEvent = new ScriptEvent(eventName, script);
			events.Add(newEvent);
		}

		/// <summary>
		/// Reads a named custom property from the atom.
		/// </summary>
		[ActionAttr(null, "GetObjectProp_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetObjectProp_object_desc")]
		public object GetObjectProp([ActionParam("GetObjectProp_propertyName_desc")] string propertyName)
		{
			return _atom.GetCustomProperty(propertyName);
		}

		/// <summary>
		/// Stores a named custom property on the atom, with no Invalidate.
		/// </summary>
		[ActionAttr(null, "SetObjectProp_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetObjectProp_object_desc")]
		public void SetObjectProp([ActionParam("SetObjectProp_propertyName_desc")] string propertyName, [ActionParam("SetObjectProp_value_desc")] object value)
		{
			_atom.SetCustomProperty(propertyName, value);
		}

		/// <summary>
		/// Searches the page holding context.ThisObject first and the whole main window second. A
		/// name present in both therefore resolves to the object on the current atom's page.
		/// Returns null if neither search finds it.
		/// </summary>
		[ActionAttr(null, "GetScreenObject_DescriptionKey")]
		public static AtomRef GetScreenObject(AtomContext context, [ActionParam("GetScreenObject_name_desc")] string name)
		{
			Page page = PageOfCurrentAtom(context);
			Atom refAtom = null;
			if (page != null)
			{
				refAtom = page.ChildFind(name, null, true, true);
			}

			if (refAtom == null)
			{
				refAtom = context.MainWindow.ChildFind(name, null, true, true);
			}

			if (refAtom != null)
			{
				return AtomContext.AtomWrapper(refAtom);
			}

			return null;
		}

		[ActionAttr(null, "DeleteScreenObject_DescriptionKey")]
		public static void DeleteScreenObject(AtomContext context, [ActionParam(ActionParamType.Expression, "object", "DeleteScreenObject_refObject_desc")] AtomRef refObject)
		{
			// Only Dynamic atoms, such as those added through AddAtomToCurrentPage, can be
			// deleted. A null wrapper, a null atom or a non-dynamic atom is ignored.
			if (refObject == null ||
				refObject._atom == null ||
				!refObject._atom.HasCapability(Capability.Dynamic))
			{
				return;
			}

			Atom refAtom = refObject._atom;

			// The atom is detached from its parent before it is disposed.
			refAtom.Parent = null;
			refAtom.Dispose();

			// If PageOf yields no page, the whole main window is invalidated instead.
			Page page = refAtom.PageOf();
			if (page != null)
			{
				page.Invalidate();
			}
			else
			{
				context.MainWindow.Invalidate();
			}
		}

		[ActionAttr(null, "GetTextFocus_DescriptionKey")]
		public static AtomRef GetTextFocus(AtomContext context)
		{
			// Returns null when the main window has no message window; otherwise it returns that
			// window wrapped.
			if (context.MainWindow.MsgWnd == null)
			{
				return null;
			}
			
			return AtomContext.AtomWrapper(context.MainWindow.MsgWnd);
		}

		/// <summary>
		/// Has effect only when this atom is a MessageWindow, which is then made the focus of its
		/// MainWindow; other atoms are ignored.
		/// </summary>
		[ActionAttr(null, "SetTextFocus_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetTextFocus_object_desc")]
		public void SetTextFocus()
		{
			MessageWindow messageWindow = _atom as MessageWindow;
			if (messageWindow != null)
			{
				messageWindow.MainWindow.Focus = messageWindow;
			}
		}

		/// <summary>
		/// Asks the context to update the screen; no atom is involved.
		/// </summary>
		[ActionAttr(null, "Redraw_DescriptionKey")]
		public static void Redraw(AtomContext context)
		{
			context.UpdateScreen();
		}

		/// <summary>
		/// Returns the script text stored for a built-in event type; GetUserEventActions does the
		/// same by event name.
		/// </summary>
		[ActionAttr(ActionFlags.Default, "GetActions_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetActions_object_desc")]
		public string GetActions([ActionParam(ActionParamType.Enum, "SetActions_eventType_desc")] ScriptEventType eventType)
		{
			return _atom.Events[eventType];
		}

		/// <summary>
		/// Replaces the script for the built-in event type through the Events indexer.
		/// </summary>
		[ActionAttr(ActionFlags.Default, "SetActions_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetActions_object_desc")]
		public void SetActions([ActionParam(ActionParamType.Enum, "SetActions_eventType_desc")] ScriptEventType eventType, [ActionParam("SetActions_script_desc")] string script)
		{
			_atom.Events[eventType] = script;
		}

		[ActionAttr(null, "GetUserEventActions_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetUserEventActions_object_desc")]
		public string GetUserEventActions([ActionParam("GetUserEventActions_eventName_desc")] string eventName)
		{
			// Looks up a user event's script by name through the Events string indexer.
			return _atom.Events[eventName];
		}

		[ActionAttr(null, "SetUserEventActions_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetUserEventActions_object_desc")]
		public void SetUserEventActions([ActionParam("SetUserEventActions_eventName_desc")] string eventName, [ActionParam("SetUserEventActions_script_desc")] string script)
		{
			// Writes a user event's script by name through the same indexer.
			_atom.Events[eventName] = script;
		}

		[ActionAttr(null, "GetScreenPosition_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetScreenPosition_object_desc")]
		public AsePosition GetScreenPosition()
		{
			// Maps the point (0,0) in the atom's own coordinates into the main window's current
			// page, giving the atom's origin there.
			Point screenPoint = new Point();
			Atom.MapPoint(_atom, false, _atom.MainWindow.CurrentPage, false, ref screenPoint);
			return new AsePosition(screenPoint);
		}

		[ActionAttr(null, "GetScreenRectangle_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetScreenRectangle_object_desc")]
		public AseRectangle GetScreenRectangle()
		{
			// Copies LocalRect and maps it the same way as GetScreenPosition, so location and size
			// are both returned in current-page terms.
			Rectangle screenRect = new Rectangle(_atom.LocalRect.Location, _atom.LocalRect.Size);
			Atom.MapRect(_atom, false, _atom.MainWindow.CurrentPage, false, ref screenRect);
			return new AseRectangle(screenRect);
		}

		[ActionAttr(null, "GetPagePosition_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetPagePosition_object_desc")]
		public AsePosition GetPagePosition()
		{
			// Maps the same origin point into TopAtom instead of the main window's current page.
			Point pagePoint = new Point();
			Atom.MapPoint(_atom, false, _atom.TopAtom, false, ref pagePoint);
			return new AsePosition(pagePoint);
		}

		[ActionAttr(null, "GetPageRectangle_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetPageRectangle_object_desc")]
		public AseRectangle GetPageRectangle()
		{
			// Page counterpart of GetScreenRectangle, mapping LocalRect into TopAtom.
			Rectangle pageRect = new Rectangle(_atom.LocalRect.Location, _atom.LocalRect.Size);
			Atom.MapRect(_atom, false, _atom.TopAtom, false, ref pageRect);
			return new AseRectangle(pageRect);
		}

		public double GridRows
		{
			[ActionAttr(null, "GetGridRows_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridRows_object_desc")]
			get
			{
				// Non-containers read 0. The setter ignores them and truncates the value, so 3.7
				// rows becomes 3.
				AtomOpen atomOpen = _atom as AtomOpen;
				return atomOpen == null ? 0 : atomOpen.GridRows;
			}
			[ActionAttr(null, "SetGridRows_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridRows_object_desc")]
			[param: ActionParam("SetGridRows_value_desc")]
			set
			{
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return;
				}
				atomOpen.GridRows = (int)value;
				_atom.Invalidate();
			}
		}

		public double GridColumns
		{
			[ActionAttr(null, "GetGridColumns_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridColumns_object_desc")]
			get
			{
				// Same rules as GridRows, applied to columns.
				AtomOpen atomOpen = _atom as AtomOpen;
				return atomOpen == null ? 0 : atomOpen.GridColumns;
			}
			[ActionAttr(null, "SetGridColumns_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridColumns_object_desc")]
			[param: ActionParam("SetGridColumns_value_desc")]
			set
			{
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return;
				}
				atomOpen.GridColumns = (int)value;
				_atom.Invalidate();
			}
		}

		public AseSize GridSize
		{
			[ActionAttr(null, "GetGridSize_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridSize_object_desc")]
			get
			{
				// Width carries columns and height carries rows: setting a size of 4 by 3 gives 4
				// columns and 3 rows. Non-containers read an empty size and ignore writes.
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return new AseSize();
				}
				return new AseSize(atomOpen.GridColumns, atomOpen.GridRows);
			}
			[ActionAttr(null, "SetGridSize_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridSize_object_desc")]
			[param: ActionParam("SetGridSize_value_desc")]
			set
			{
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return;
				}
				// Both values are truncated and written before a single Invalidate on the
				// container.
				atomOpen.GridRows = (int)value._height;
				atomOpen.GridColumns = (int)value._width;
				atomOpen.Invalidate();
			}
		}

		public double GridMargin
		{
			[ActionAttr(null, "GetGridMargin_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridMargin_object_desc")]
			get
			{
				// Same rules as GridRows, applied to the margin.
				AtomOpen atomOpen = _atom as AtomOpen;
				return atomOpen == null ? 0 : atomOpen.GridMargin;
			}
			[ActionAttr(null, "SetGridMargin_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridMargin_object_desc")]
			[param: ActionParam("SetGridMargin_value_desc")]
			set
			{
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return;
				}
				atomOpen.GridMargin = (int)value;
				_atom.Invalidate();
			}
		}

		public AtomGridInsertType GridInsertType
		{
			[ActionAttr(null, "GetGridInsertType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridInsertType_object_desc")]
			get
			{
				// Non-containers report ShiftRight. The setter ignores them and does not
				// invalidate.
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen != null)
				{
					return atomOpen.GridInsert;
				}
				return AtomGridInsertType.ShiftRight;
			}
			[ActionAttr(null, "SetGridInsertType_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridInsertType_object_desc")]
			[param: ActionParam("SetGridInsertType_value_desc")]
			set
			{
				AtomOpen atomOpen = _atom as AtomOpen;
				if (atomOpen == null)
				{
					return;
				}
				atomOpen.GridInsert = value;
			}
		}

		[ActionAttr(ActionFlags.Default, "SetGridLocation3_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetGridLocation3_object_desc")]
		public void SetGridLocation([ActionParam("SetGridLocation3_x_desc")] double x, [ActionParam("SetGridLocation3_y_desc")] double y)
		{
			// Works on the parent container, not on this atom. A parentless atom is ignored, and x
			// and y are truncated to ints.
			AtomOpen atomOpen = _atom.Parent;
			if (atomOpen == null)
			{
				return;
			}

			Point p = new Point((int)x, (int)y);
			atomOpen.InsertAtActionPos(_atom, p);

			atomOpen.Invalidate();
		}

		public AsePosition GridLocation
		{
			[ActionAttr(null, "GetGridLocation_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "GetGridLocation_object_desc")]
			get
			{
				// Returns null for a parentless atom; otherwise it returns the position the parent
				// reports for this atom.
				AtomOpen atomOpen = _atom.Parent;
				if (atomOpen == null)
				{
					return null;
				}
				Point pointLocation = atomOpen.GetActionInsertPos(_atom);
				return new AsePosition(pointLocation);
			}
			[ActionAttr(null, "SetGridLocation2_DescriptionKey")]
			[ActionParam(ActionParamType.ScreenObject, "SetGridLocation2_object_desc")]
			[param: ActionParam("SetGridLocation2_value_desc")]
			set
			{
				// Same steps as SetGridLocation, reading the point from the position's _x and _y
				// fields.
				AtomOpen atomOpen = _atom.Parent;
				if (atomOpen == null)
				{
					return;
				}

				Point p = new Point((int)value._x, (int)value._y);
				atomOpen.InsertAtActionPos(_atom, p);

				atomOpen.Invalidate();
			}
		}

		public override double Xpos
		{
			get
			{
				// Reads through the popup-aware helper, so an atom parented to the MainWindow
				// reports page-relative coordinates.
				return GetBoundingBoxPopupHack(_atom).X;
			}
			set
			{
				// Rounds half up by adding .5 and then truncating: 3.4 gives 3, 3.5 gives 4, and
				// -2.7 gives -2 because the cast truncates toward zero.
				Rectangle bb = GetBoundingBoxPopupHack(_atom);
				bb.X = (int)(value + .5);
				SetBoundingBoxPopupHack(_atom, bb);
			}
		}

		public override double Ypos
		{
			get
			{
				return GetBoundingBoxPopupHack(_atom).Y;
			}
			set
			{
				// Same rounding and helper round-trip as the Xpos setter.
				Rectangle bb = GetBoundingBoxPopupHack(_atom);
				bb.Y = (int)(value + .5);
				SetBoundingBoxPopupHack(_atom, bb);
			}
		}

		public override double Width
		{
			get
			{
				// Width, Height and Size use BoundingBox directly rather than the popup helper and
				// write back with UpdateBoundingBox.
				return _atom.BoundingBox.Width;
			}
			set
			{
				Rectangle bb = _atom.BoundingBox;
				// Same .5 rounding as Xpos, so 99.5 becomes 100.
				bb.Width = (int)(value + .5);
				_atom.UpdateBoundingBox(bb);
			}
		}

		public override double Height
		{
			get
			{
				return _atom.BoundingBox.Height;
			}
			set
			{
				Rectangle bb = _atom.BoundingBox;
				// Same .5 rounding as Width, applied to the height.
				bb.Height = (int)(value + .5);
				_atom.UpdateBoundingBox(bb);
			}
		}

		public override AsePosition Position
		{
			get
			{
				// The location comes from the popup-aware box.
				return new AsePosition(GetBoundingBoxPopupHack(_atom).Location);
			}
			set
			{
				// Both coordinates are rounded separately and written back in one call through the
				// helper.
				Rectangle bb = GetBoundingBoxPopupHack(_atom);
				bb.X = (int)(value.Xpos + .5);
				bb.Y = (int)(value.Ypos + .5);
				SetBoundingBoxPopupHack(_atom, bb);
			}
		}

		public override AseSize Size
		{
			get
			{
				return new AseSize(_atom.BoundingBox.Size);
			}
			set
			{
				// Rounds width and height the same way and keeps the current location.
				Rectangle bb = _atom.BoundingBox;
				bb.Width = (int)(value.Width + .5);
				bb.Height = (int)(value.Height + .5);
				_atom.UpdateBoundingBox(bb);
			}
		}
		
		public override AseRectangle Rectangle
		{
			get
			{
				// Gets the popup-aware box.
				return new AseRectangle(GetBoundingBoxPopupHack(_atom));
			}
			set
			{
				// Rounds each of the four values half up before one write through the helper.
				Rectangle bb = new Rectangle((int)(value.Xpos + .5), (int)(value.Ypos + .5), (int)(value.Width + .5), (int)(value.Height + .5));
				SetBoundingBoxPopupHack(_atom, bb);
			}
		}

		/// <summary>
		/// Pairs with SetBoundingBoxPopupHack. For an atom parented to the MainWindow that has a
		/// current page, it returns ScreenRect converted into that page's client coordinates. Every
		/// other atom gets its BoundingBox as is.
		/// </summary>
		private static Rectangle GetBoundingBoxPopupHack(Atom atom)
		{
			if (atom.Parent != null && atom.Parent is MainWindow)
			{	// we need to do some translation for popups, so they appear relative to the top page, not window
				Page page = ((MainWindow)atom.Parent).CurrentPage;
				if (page != null)
				{
					Rectangle bb = atom.ScreenRect;
					page.ScreenToClient(ref bb);
					return bb;
				}
			}

			return atom.BoundingBox;
		}

		/// <summary>
		/// Inverse of the getter: a page-relative box is converted back with ClientToScreen before
		/// UpdateBoundingBox. Writing back a value just read therefore leaves a popup where it was.
		/// With no current page the box is passed through unchanged.
		/// </summary>
		private static void SetBoundingBoxPopupHack(Atom atom, Rectangle boundingBox)
		{
			if (atom.Parent != null && atom.Parent is MainWindow)
			{	// we need to do some translation for popups, so they appear relative to the top page, not window
				Page page = ((MainWindow)atom.Parent).CurrentPage;
				if (page != null)
				{
					page.ClientToScreen(ref boundingBox);
				}
			}

			atom.UpdateBoundingBox(boundingBox);
		}

		[ActionAttr(null, "SetPosition_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SetPosition_object_desc")]
		public void SetPosition([ActionParam("SetPosition_xOffset_desc")] double xOffset, [ActionParam("SetPosition_yOffset_desc")] double yOffset, [ActionParam(ActionParamType.Enum, "SetPosition_hJust_desc")] HorizontalJust hJust, [ActionParam(ActionParamType.Enum, "SetPosition_vJust_desc")] VerticalJust vJust)
		{
			// Offsets are rounded half up, as in the position setters.
			int x = (int)(xOffset + .5);
			int y = (int)(yOffset + .5);

			// Invalidate runs once before the move and once after it.
			_atom.Invalidate();
			// Atoms parented to the MainWindow are repositioned through ChangePopup, which
			// receives the atom as a Page (null if it is not one). Other atoms position themselves
			// with the given justification.
			if (_atom.Parent != null && _atom.Parent is MainWindow)
			{
				((MainWindow)_atom.Parent).ChangePopup(_atom as Page, new Point(x, y), hJust, vJust);
			}
			else
			{
				_atom.SetPosition(new Point(x, y), hJust, vJust);
			}
			_atom.Invalidate();
		}

		public override void SetPosition(double x, double y)
		{
			// Same as setting Position: rounded absolute coordinates written through the popup
			// helper.
			Rectangle rect = GetBoundingBoxPopupHack(_atom);
			rect.X = (int)(x + 0.5);
			rect.Y = (int)(y + 0.5);
			SetBoundingBoxPopupHack(_atom, rect);
		}

		public override void MovePosition(double x, double y)
		{
			// The delta, not the result, is rounded half up and truncated: +1.2 moves by 1, -1.2
			// becomes -0.7 and moves by 0, and -1.6 moves by -1.
			Rectangle rect = GetBoundingBoxPopupHack(_atom);
			rect.X += (int)(x + 0.5);
			rect.Y += (int)(y + 0.5);
			SetBoundingBoxPopupHack(_atom, rect);
		}

		public override void MovePosition(AsePosition value)
		{
			// Same delta rounding as the numeric overload, read from the position's Xpos and Ypos.
			Rectangle rect = GetBoundingBoxPopupHack(_atom);
			rect.X += (int)(value.Xpos + 0.5);
			rect.Y += (int)(value.Ypos + 0.5);
			SetBoundingBoxPopupHack(_atom, rect);
		}

		public override void SetSize(double width, double height)
		{
			// Absolute size, rounded half up, with the location kept.
			Rectangle rect = _atom.BoundingBox;
			rect.Width = (int)(width + 0.5);
			rect.Height = (int)(height + 0.5);
			_atom.UpdateBoundingBox(rect);
		}

		public override void ChangeSize(double width, double height)
		{
			// Adds rounded deltas to the current size; the same truncation toward zero as
			// MovePosition applies, so -1.2 changes nothing.
			Rectangle rect = _atom.BoundingBox;
			rect.Width += (int)(width + 0.5);
			rect.Height += (int)(height + 0.5);
			_atom.UpdateBoundingBox(rect);
		}

		public override void ChangeSize(AseSize value)
		{
			// Same as the numeric ChangeSize, reading Width and Height from the AseSize.
			Rectangle rect = _atom.BoundingBox;
			rect.Width += (int)(value.Width + 0.5);
			rect.Height += (int)(value.Height + 0.5);
			_atom.UpdateBoundingBox(rect);
		}

		public override void SetRectangle(double x, double y, double width, double height)
		{
			// Rounds all four values and writes them through the popup helper in one call.
			SetBoundingBoxPopupHack(_atom, new Rectangle((int)(x + 0.5), (int)(y + 0.5), (int)(width + 0.5), (int)(height + 0.5)));
		}

		/// <summary>
		/// Picks landscape when the area is strictly wider than tall, using the current page's size
		/// if there is one and the main window's otherwise. It then prints scaled through the
		/// three-argument overload.
		/// </summary>
		[ActionAttr(ActionFlags.Rubicon, "Print0_DescriptionKey")]
		public static Task Print(AtomContext context)
		{
			if (!AseType.IsActionSupported(null, "Print"))
			{
				return Task.CompletedTask;
			}

			MainWindow mainWnd = context.MainWindow;
			if (mainWnd == null)
			{
				return Task.CompletedTask;
			}

			Size size = mainWnd.Size;
			if (mainWnd.CurrentPage != null)
			{
				size = mainWnd.CurrentPage.Size;
			}
			bool landscape = size.Width > size.Height;

			return Print(context, PrintType.Scale, landscape);
		}

		[ActionAttr(null, "Print2_DescriptionKey")]
		public static async Task Print(AtomContext context,
			[ActionParam(ActionParamType.Enum, "Print2_printType_desc")] PrintType printType,
			[ActionParam(ActionParamType.Bool, "Print2_landscape_desc")] bool landscape)
		{
			// Support and a main window are checked again here because scripts can call this
			// overload directly.
			if (!AseType.IsActionSupported(null, "Print"))
			{
				return;
			}

			MainWindow mainWnd = context.MainWindow;
			if (mainWnd == null)
			{
				return;
			}

			// With no current page, the main window is printed at its present bounds.
			if (mainWnd.CurrentPage == null)
			{
				await Print(mainWnd.AppMngr, mainWnd, printType, landscape);
				return;
			}

			// The window is temporarily resized to the current page's client rect and fitted
			// before printing. Its saved bounds are restored and refitted once printing completes.
			Rectangle saveRect = mainWnd.BoundingBox;
			mainWnd.BoundingBox = mainWnd.CurrentPage.ClientRect;
			mainWnd.DoFitPage();
			await Print(mainWnd.AppMngr, mainWnd, printType, landscape);
			mainWnd.BoundingBox = saveRect;
			mainWnd.DoFitPage();
		}

		/// <summary>
		/// Prints this atom at actual size. A square atom counts as portrait, because landscape
		/// requires width strictly greater than height.
		/// </summary>
		[ActionAttr(null, "Print1_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Print1_object_desc")]
		public Task Print()
		{
			if (!AseType.IsActionSupported(null, "Print"))
			{
				return Task.CompletedTask;
			}

			bool landscape = _atom.Size.Width > _atom.Size.Height;

			return Print(PrintType.Actual, landscape);
		}

		/// <summary>
		/// Prints this atom with the caller's print type and orientation, after the support check.
		/// </summary>
		[ActionAttr(null, "Print3_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "Print3_object_desc")]
		public Task Print(
			[ActionParam(ActionParamType.Enum, "Print2_printType_desc")] PrintType printType,
			[ActionParam(ActionParamType.Bool, "Print2_landscape_desc")] bool landscape)
		{
			if (!AseType.IsActionSupported(null, "Print"))
			{
				return Task.CompletedTask;
			}

			return AtomRef.Print(_atom.AppMngr, _atom, printType, landscape);
		}

		/// <summary>
		/// All print paths end here; a printer is created from ScriptAtomPrinterFactory for each
		/// call.
		/// </summary>
		private static Task Print(
			IAppMngr appMngr,
			Atom atomToPrint,
			PrintType printType,
			bool landscape)
		{
			return ScriptAtomPrinterFactory.Create()
				.PrintAtom(appMngr, atomToPrint, printType, landscape);
		}

		#endregion AtomRef Actions
		#region Helpers

		/// <summary>
		/// True only for a non-null atom and a destination type strictly derived from AtomRef.
		/// Because IsSubclassOf excludes the type itself, AtomRef as the destination returns false.
		/// </summary>
		protected override bool DoCanConvertToType(Type destType)
		{
			if (_atom != null)
			{
				if (destType.IsSubclassOf(typeof(AtomRef)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Ignores destType and returns whatever wrapper AtomContext.AtomWrapper builds for this
		/// atom.
		/// </summary>
		protected override object DoConvertToType(Type destType)
		{
			return AtomContext.AtomWrapper(_atom);
		}

		/// <summary>
		/// Returns null when there is no ThisObject, which makes GetScreenObject search only the
		/// main window.
		/// </summary>
		protected static Page PageOfCurrentAtom(AtomContext context)
		{
			if (context.ThisObject != null)
			{
				return context.ThisObject._atom.PageOf();
			}
			return null;
		}

		/// <summary>
		/// Null context or atom is ignored. The atom loses Saveable and gains Dynamic, which is
		/// what lets DeleteScreenObject remove it later and GetChildList still list it. Its ids are
		/// validated before it is added to the main window's TopPage, which is then invalidated. If
		/// there is no TopPage, the atom is flagged but not added.
		/// </summary>
		protected static void AddAtomToCurrentPage(AtomContext context, Atom atom)
		{
			if (context == null || atom == null)
			{
				return;
			}

			atom.RemoveCapabilities(Capability.Saveable);
			atom.AddCapabilities(Capability.Dynamic);
			atom.RecursiveValidateUniqueId();

			MainWindow mainWindow = context.MainWindow;
			Page page = mainWindow.TopPage;

			if (page != null)
			{
				page.AddChild(atom);
				page.Invalidate();
			}
		}

		/// <summary>
		/// Calls GetElement with positions 1 through Count and keeps only string elements: a list
		/// of "a", 5, "b" gives ["a", "b"]. A null list gives an empty result, not null.
		/// </summary>
		protected List<string> ToStringList(AseListVar value)
		{
			List<string> stringList = new List<string>();
			if (value != null)
			{
				for (int index = 0; index < value.Count; index++)
				{
					string str = value.GetElement(index + 1) as string;
					if (str != null)
					{
						stringList.Add(str);
					}
				}
			}

			return stringList;
		}

		/// <summary>
		/// The parameter shadows the _atom field. Returns null for non-containers or empty
		/// containers, and otherwise wraps only children that have the Saveable or Dynamic
		/// capability.
		/// </summary>
		private List<AtomRef> GetChildList(Atom _atom)
		{
			AtomOpen atomOpen = _atom as AtomOpen;
			if (atomOpen == null || atomOpen.Children == null || atomOpen.Children.Count == 0)
			{
				return null;
			}

			ReadOnlyCollection<Atom> children = atomOpen.Children;
			List<AtomRef> list = new List<AtomRef>(children.Count);
			foreach (Atom atom in children)
			{
				Capability capabilities = atom.Capabilities;
				if ((capabilities & Capability.Saveable) != Capability.None ||
					(capabilities & Capability.Dynamic) != Capability.None)
				{
					list.Add(AtomContext.AtomWrapper(atom));
				}
			}

			return list;
		}

		/// <summary>
		/// Tests run in the order written and the first match wins, so the order matters for any
		/// class that passes more than one test. Unmatched classes give Unknown.
		/// </summary>
		private AseAtomType GetType(Atom atom)
		{
			if (atom is Button)
			{
				return AseAtomType.Button;
			}
			else if (atom is GroupBox)
			{
				return AseAtomType.GroupBox;
			}
			else if (atom is Label)
			{
				return AseAtomType.Label;
			}
			else if (atom is Line)
			{
				return AseAtomType.Line;
			}
			else if (atom is MessageWindow)
			{
				return AseAtomType.MessageWindow;
			}
			else if (atom is Page)
			{
				return AseAtomType.Page;
			}
			else if (atom is Checkbox)
			{
				return AseAtomType.Checkbox;
			}
			else if (atom is SmartSym)
			{
				return AseAtomType.Symbol;
			}
			else if (atom is TabControl)
			{
				return AseAtomType.TabControl;
			}
			else if (atom is Video)
			{
				return AseAtomType.Video;
			}
			else if (atom is MultipleChoiceQuestion)
			{
				return AseAtomType.MultipleChoiceQuestion;
			}

			return AseAtomType.Unknown;
		}

		/// <summary>
		/// Uses the explicitly set value of PropertyShape and falls back to Rectangle when SetVal
		/// has no value.
		/// </summary>
		private ShapeType ShapeToEnum(Atom atom)
		{
			ThemeEnumRef<ShapeType> shape = atom.PropertyShape;
			ShapeType type = atom.PropertyShape.SetVal.HasValue ? atom.PropertyShape.SetVal.Value : ShapeType.Rectangle;
			return type;
		}

		/// <summary>
		/// Pairs the chosen shape with Rectangle, the same value ShapeToEnum falls back to.
		/// </summary>
		private ThemeEnumRef<ShapeType> EnumToShape(ShapeType value)
		{
			ThemeEnumRef<ShapeType> shape = new ThemeEnumRef<ShapeType>(value, ShapeType.Rectangle);
			return shape;
		}

		/// <summary>
		/// Same scheme as ShapeToEnum, with None as the fallback.
		/// </summary>
		private ThemeGradient GradientToEnum(Atom atom)
		{
			ThemeEnumRef<ThemeGradient> gradient = atom.BgGradient;
			ThemeGradient theme = atom.BgGradient.SetVal.HasValue ? atom.BgGradient.SetVal.Value : ThemeGradient.None;
			return theme;
		}

		/// <summary>
		/// Pairs the value with None, matching GradientToEnum's fallback.
		/// </summary>
		private ThemeEnumRef<ThemeGradient> EnumToGradient(ThemeGradient value)
		{
			ThemeEnumRef<ThemeGradient> gradient = new ThemeEnumRef<ThemeGradient>(value, ThemeGradient.None);
			return gradient;
		}

		/// <summary>
		/// All outputs are preset to Plain with every flag false, so a value outside the switch
		/// yields plain text. TextOnly: Plain with no flags. FormattedText: TextMarkup with format.
		/// FormattedDocument: DocumentMarkup with format. SpeechText: TextMarkup with speech only.
		/// All: DocumentMarkup with format, code and speech.
		/// </summary>
		[ActionAttr(true)]
		public static void ConvertTextType(AtomRef.ActionTextType srcType, out GetTextType msgWndTextType, out bool includeFormat, out bool includeCode, out bool includeSpeech)
		{
			includeFormat = false;
			includeCode = false;
			includeSpeech = false;
			msgWndTextType = GetTextType.Plain;

			switch (srcType)
			{
				case ActionTextType.TextOnly:
					msgWndTextType = GetTextType.Plain;
					includeFormat = false;
					includeCode = false;
					includeSpeech = false;
					break;

				case ActionTextType.FormattedText:
					msgWndTextType = GetTextType.TextMarkup;
					includeFormat = true;
					includeCode = false;
					includeSpeech = false;
					break;

				case ActionTextType.FormattedDocument:
					msgWndTextType = GetTextType.DocumentMarkup;
					includeFormat = true;
					includeCode = false;
					includeSpeech = false;
					break;

				case ActionTextType.SpeechText:
					msgWndTextType = GetTextType.TextMarkup;
					includeFormat = false;
					includeCode = false;
					includeSpeech = true;
					break;

				case ActionTextType.All:
					msgWndTextType = GetTextType.DocumentMarkup;
					includeFormat = true;
					includeCode = true;
					includeSpeech = true;
					break;
			}
		}

		/// <summary>
		/// Returns null for a null atom; otherwise it expands the type through ConvertTextType and
		/// passes the four results to Atom.GetText.
		/// </summary>
		[ActionAttr(true)]
		public static string GetAtomText(Atom atom, ActionTextType type)
		{
			if (atom == null)
			{
				return null;
			}

			bool includeFormat = false;
			bool includeCode = false;
			bool includeSpeech = false;
			GetTextType text = GetTextType.Plain;
			ConvertTextType(type, out text, out includeFormat, out includeCode, out includeSpeech);
			return atom.GetText(text, includeFormat, includeCode, includeSpeech);
		}

		/// <summary>
		/// Gives the atom's Name, or "Unknown" when there is no atom.
		/// </summary>
		[ActionAttr(true)]
		public override string ToString()
		{
			if (this._atom != null)
			{
				return this._atom.Name;
			}
			return "Unknown";
		}

		#endregion Helpers
		#region IComparable implementation

		/// <summary>
		/// Returns 0 only when both wrappers hold the same atom reference. Any other case,
		/// including null or a non-AtomRef argument, returns 1, so this never returns a negative
		/// value.
		/// </summary>
		public int CompareTo(object obj)
		{
			AtomRef rhs = obj as AtomRef;
			if (rhs == null)
			{
				return 1;
			}

			return (this._atom == rhs._atom) ? 0 : 1;
		}

		#endregion
	}
	#endregion AtomRef Actions
}
