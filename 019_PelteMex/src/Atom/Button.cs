/*
 * Implements a button atom whose visible content is normally one SmartSym child held in _smartSym,
 * and most text, font, colour, justification, symbol and image properties are forwarded to that
 * child. A Group button instead holds free-form children and reads its text or symbol from the
 * first suitable child. GetSmartSym finds or creates the child and strips any other children for
 * non-group types; it runs after load, copy, type change and every layout update, and the
 * _inGetSmartSym flag stops it from running again while it is already running. Mouse down, move
 * and up drive the Normal, Hot and Pressed states, and a release inside the button counts usage,
 * raises OnButtonSelect, inserts predictor text and runs the Selected script. The Insert methods
 * push the button's text or symbol into the message window, and drag-and-drop sets a symbol or
 * adds sound and video actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using CommonRefactor.Base.DataTypes;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Themes;
using Common.NetStandard.RubiconInterface;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.Atom
{
	///	<summary>
	///	Button atom
	///
	///	There are currently five types:
	///		Standard(w/ symbolization)
	///		Standard (w/o symbolization)
	///		Symbolate (full text symbols)
	///		Group (multiple children, but not a symbol with overlays)
	///		Predictor
	///	</summary>

	public class Button : AtomOpen
	{
		//-----------------------------------
		public static string	XmlNode_Object = "button";

		/// <summary>
		/// Raised by OnClicked only when a press is released inside the button, after usage is
		/// counted and before predictor insertion and the Selected script.
		/// </summary>
		public event OnButtonSelectHandler	OnButtonSelect;
        public delegate void OnButtonSelectHandler(object sender, MouseEventArgs args);

        /// <summary>
        /// Passed to AtlasPadding for the SmartSym when the type is Symbolate; every other type
        /// gets a default AtlasPadding in UpdateSmartSymForButtonType.
        /// </summary>
        private const int SYMBOLATE_PADDING = 10;

		//-----------------------------------
		//-- public properties and methods
		//-----------------------------------
		
		public ControlState State 
		{ 
			// Changed only through SetState, which invalidates the button when the value differs.
			get { return _state; }
		}

		public override string FriendlyObjectName
		{
			get { return "Button"; }
		}

		public override string XmlNode_ObjectProp
		{
			get	{	return XmlNode_Object;	}
		}
	
		public override ScriptEventType SupportedEventTypes
		{
			// Adds Selected to whatever the base supports; OnClicked fires it through HandleEvent.
			get	{	return base.SupportedEventTypes | ScriptEventType.Selected;	}
		}

		public override ScriptEventType DefaultEventType
		{
			get	{	return ScriptEventType.Selected;	}
		}

		public override Rectangle ClientRect
		{
			//<margin> is negative to cause reduction
			get 
			{
				Rectangle r;

				// Takes the theme's client rectangle for the current clip mode, then inflates it
				// by the negative margin, which shrinks every side. For example, a 100x60 client
				// area with margin 5 becomes 90x50, moved in by 5 on each edge.
				r = _propHelper.GetRect( ThemeRect.Client, _clipContent, LocalRect );
				r.Inflate( -_clientMargin, -_clientMargin );
				return r;
			}
		}


		//-----------------------------------
		//-- Text
		//-----------------------------------

		public override int PropertyLineLeading 
		{
			get 
			{
				// Reads 0 when there is no SmartSym, and the setter is dropped in that case.
				return _smartSym == null ? 0 : _smartSym.PropertyLineLeading; 
			}

			set 
			{
				if( _smartSym != null ) _smartSym.PropertyLineLeading = value;
			}
		}

		public SymbolateProperties SymbolateProps 
		{
			get 
			{
				// Returns null without a SmartSym, and assignments are ignored in that case.
				return _smartSym == null ? null : _smartSym.GetSymbolateProperties();
			}

			set 
			{
				if( _smartSym != null ) _smartSym.SetSymbolateProperties( value );
			}
		}

		/// <summary>
		/// Wrapper around GetText() that pulls that text from the SmartSym
		/// </summary>
		/// <param name="type"></param>
		/// <param name="includeFormatting"></param>
		/// <param name="includeCode"></param>
		/// <param name="includeSpeech"></param>
		/// <returns></returns>
		public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			// Looks at the bound SmartSym first. If that gives null or empty text, it falls back
			// to scanning the children.
			string strText = null;

			if (_smartSym != null)
			{
				strText = _smartSym.GetText(type, includeFormatting, includeCode, includeSpeech);
			}

			if (string.IsNullOrEmpty(strText))
			{
				//  this is a group button (i.e. a bunch of toolbar buttons in a group) find the first smart sym or label
				if (HasChildren)
				{
					foreach (Atom atom in Children)
					{
						SmartSym sym = atom as SmartSym;
						if (sym != null)
						{
							// Returns the first SmartSym or Label child in child order, even if
							// its text is empty; later children are never examined.
							return sym.GetText(type, includeFormatting, includeCode, includeSpeech);
						}
						else
						{
							//  could also be a normal label
							Label label = atom as Label;
							if (label != null)
								return label.GetText(type, includeFormatting, includeCode, includeSpeech);
						}
					}
				}
				// Returns an empty string rather than null when no child supplies text.
				return "";
			}
			else
			{
				return strText;
			}
		}

        /// <summary>
        /// Sets the text of the button, or of the first smart sym or label child of a group button.
        /// </summary>
        /// <param name="text"></param>
        public override void SetText(string text, bool isUserText, SymbolateType symbolateType)
		{
			// Only one target receives the text: the bound SmartSym, or failing that the first
			// SmartSym or Label child. Every other child keeps its old text.
			if (null != _smartSym)
			{
				_smartSym.SetText(text, isUserText, symbolateType);
				Invalidate();
			}
			else if (HasChildren)
			{
				//  Look for a label child...
				foreach (Atom child in Children)
				{
					SmartSym sym = child as SmartSym;
					if (null != sym)
					{
						sym.SetText(text, isUserText, symbolateType);
						Invalidate();
						break;
					}
					else
					{
						//  could also be a normal label
						Label label = child as Label;
						if (label != null)
						{
							label.SetText(text, isUserText, symbolateType);
							Invalidate();
							break;
						}
					}
				}
			}
		}

		public override string PropertySpeakText
		{
			// Uses GetAllText, so the speech text joins every Label the child search finds,
			// ordered by screen position.
			get { return GetAllText( GetTextType.Speaking, false, false, true );  }
		}

		public override string PropertySymbol
		{
			get
			{
				// For a button with no bound SmartSym, such as a Group, the getter falls back to
				// the first SmartSym child, or null when there are no children.
				if (_smartSym != null) return _smartSym.PropertySymbol;
				if (!HasChildren) return null;

				// group buttons
				foreach( Atom a in Children )
				{
					SmartSym smartSym = a as SmartSym;
					if( smartSym != null ) return smartSym.PropertySymbol;
				}

				return null;
			}
			set
			{
				// Any button with a SmartSym child takes this branch, including a standard button
				// whose bound child is that SmartSym. The SymbolRef route further down runs only
				// when no SmartSym child exists, and it then forwards only if _smartSym is set.
				if( HasChildren )
				{
					// group buttons
					foreach( Atom a in Children )
					{
						SmartSym smartSym = a as SmartSym;
						if( smartSym != null )
						{
							smartSym.PropertySymbol = value;
							Invalidate();
							return;
						}
					}
				}
				SymbolRef = ( value == null )? null : new SymbolReference( value );
				Invalidate();
			}
		}

		public override Color PropertyTextColor
		{
			get
			{
				// Without a SmartSym the colour reads Black, and the background below reads
				// Transparent; both setters do nothing in that case.
				return ( _smartSym != null ) ? _smartSym.PropertyTextColor : Color.Black;
			}
			set
			{
				if( _smartSym != null )
					_smartSym.PropertyTextColor = value;
			}
		}

		public override Color PropertyTextBackgroundColor
		{
			get	
			{
				return ( _smartSym != null ) ? _smartSym.PropertyTextBackgroundColor : Color.Transparent;
			}
			set
			{
				if( _smartSym != null )
					_smartSym.PropertyTextBackgroundColor = value;
			}
		}

		public override FontDescr PropertyFont
		{
			get
			{
				// Falls back to the font of the button's own formatting style when there is no
				// SmartSym.
				return ( _smartSym != null ) ? _smartSym.PropertyFont : GetTextFormattingStyle().FontDescr;
			}
			set
			{
				if( _smartSym != null )
					_smartSym.PropertyFont = value;
			}
		}

		public override HorizontalJust PropertyHorzJust 
		{ 
			get 
			{
				// Goes through HorzJust, so the value is cached even while no SmartSym exists.
				return HorzJust; 
			}
			set 
			{
				HorzJust = value; 
			}
		}

		public override VerticalJust PropertyVertJust 
		{ 
			get 
			{
				return VertJust; 
			}
			set 
			{
				VertJust = value; 
			}
		}

		public override string AudioCue
		{
			get 
			{
				// A predictor reports its plain text as the cue, whatever was stored. The setter
				// still stores the value in the base, and GetPropertyEnumerator hides AudioCue for
				// predictors.
				if( IsPredictor )//add this so that the Editor will autopopulate Predictors AudioCue settings box as the text of the button
				{
					return GetText( GetTextType.Plain, false, false, false );
				}
				return base.AudioCue;
			}
			set
			{
				base.AudioCue = value;
			}
		}


		//-----------------------------------
		//-- Properties
		//-----------------------------------

		public ButtonType ButtonType
		{
			get { return _buttonType; }

			set
			{

				// IsPredictor is evaluated against the old type here. Turning a predictor into
				// Standard, Symbolate or Group clears the SmartSym content, which removes the
				// placeholder image and text that GetSmartSym puts on predictors in design mode.
				// Changing from one predictor type to another clears nothing.
				if (IsPredictor && _smartSym != null)
				{
					switch (value)
					{
						case ButtonType.Standard:
						case ButtonType.Symbolate:
						case ButtonType.Group:
						{
							//convert to regular, but clear out the smartsym, as it isn't correct for this type
							_smartSym.SetContent( null, null );
						}
						break;
					}
				}
				else if (value == ButtonType.Symbolate && _smartSym != null)
				{
					// A non-predictor turned into Symbolate loses its symbol reference, while its
					// text is kept.
					_smartSym.SymbolRef = null;
				}

				// The new type is stored before the layout switch and the rebuild below, because
				// both read _buttonType.
				_buttonType = value;

				switch( _buttonType )
				{
					case ButtonType.Group:
						if( _smartSym != null ) 
						{
							_smartSym.ShowSelectedText = false;
							
							// A SmartSym with no text and no image is removed. OnBeforeRemoveChild
							// then saves its style and label and clears _smartSym.
							if (_smartSym.Text.Length <= 0 && _smartSym.Image == null)
							{
								RemoveChild(_smartSym);
							}
						}
						LayoutType = AtomLayoutType.FreeForm;
						break;

					default:
						// Every non-group type, predictors included, uses Fill layout; Group uses
						// FreeForm.
						LayoutType = AtomLayoutType.Fill;
						break;

				}
				
				// GetSmartSym must run before UpdateSmartSymForButtonType, which reads _smartSym.
				// For Group it leaves _smartSym null, so any kept child is reached only through
				// the child scans.
				GetSmartSym();
				UpdateSmartSymForButtonType();
			}
		}

		public ButtonTypeForPicker ButtonTypeForPicker
		{
			get
			{
				// PhrasePredictor and CharPredictor both appear as WordPredictor. Because of this,
				// a picker round trip can turn them into WordPredictor.
				switch (ButtonType)
				{
					case ButtonType.Standard:
						return ButtonTypeForPicker.Standard;

					case ButtonType.Symbolate:
						return ButtonTypeForPicker.Symbolate;

					case ButtonType.Group:
						return ButtonTypeForPicker.Group;

					default:
						return ButtonTypeForPicker.WordPredictor;
				}
			}
			set
			{
				// An unknown picker value falls back to Standard.
				switch (value)
				{
					case ButtonTypeForPicker.Standard:
						ButtonType = ButtonType.Standard;
						break;

					case ButtonTypeForPicker.Symbolate:
						ButtonType = ButtonType.Symbolate;
						break;

					case ButtonTypeForPicker.Group:
						ButtonType = ButtonType.Group;
						break;

					case ButtonTypeForPicker.WordPredictor:
						ButtonType = ButtonType.WordPredictor;
						break;

					default:
						ButtonType = ButtonType.Standard;
						break;
				}
			}
		}

		public bool IsPredictor
		{
			get
			{
				// Exactly the three predictor types count as predictors; Standard, Symbolate and
				// Group do not.
				switch( _buttonType )
				{
					case ButtonType.WordPredictor:
					case ButtonType.PhrasePredictor:
					case ButtonType.CharPredictor:
						return true;
				}
				return false;
			}
		}

		public virtual string Text
		{
			get
			{
				// Reads an empty string without a SmartSym; the setter then does nothing.
				if (_smartSym == null)
				{
					return "";
				}
				else
				{
					return _smartSym.Text;
				}
			}

			set
			{
				if (_smartSym != null)
				{
					_smartSym.Text = value;
				}
			}
		}

		public virtual string SpeakingText
		{
			get
			{
				if (_smartSym == null) return "";
				return _smartSym.SpeakingText;
			}
		}

		public string MarkedUpText
		{
			get
			{
				// Without a SmartSym it builds markup from a one-spaced, centred ParaFormatting
				// followed by the button's style markup, so a group button still yields formatting
				// that can be saved. The setter is ignored in that case.
				if( _smartSym != null )
					return _smartSym.MarkedUpText;

				//since we are relying on the desgin to set this child guy for us
				//and the previous group buttons didn't, I create a TextFormatting 
				//Object and ParaFormatting object to set the marked up text so that
				//we can save them and set all the right stuff

				TextFormatting		theFormatting = GetTextFormattingStyle();
				ParaFormatting		thePara = new ParaFormatting(1f, 1f, HorizontalJust.Center, (float)0.0);

				return thePara.GetMarkup() + theFormatting.GetMarkup(null);

			}
			set
			{
				if( _smartSym != null )
					_smartSym.MarkedUpText = value;
			}
		}

		public string RichTextEditorMarkedUpText
		{
			get { return MarkedUpText; }
			set
			{
				MarkedUpText = value;
				SetThemePropTextProps();//This needs to be set because the MarkedUpText was not setting all the values for all the text props.
			}
		}

		//-----------------------------------

		public override FontDescr Font
		{
			get
			{
				// The getter prefers the SmartSym. The setter writes both the base and the
				// SmartSym so they stay in step; TextColor and TextBackgroundColor below work the
				// same way.
				return ( _smartSym == null ) ? GetTextFormattingStyle().FontDescr : _smartSym.Font;
			}
			set
			{
				base.Font = value;
				if( _smartSym != null )
					_smartSym.Font = value;
			}
		}

		public override Color TextColor
		{
			get
			{
				return ( _smartSym == null ) ? GetTextFormattingStyle().TheColor : _smartSym.TextColor;
			}
			set
			{
				base.TextColor = value;
				if( _smartSym != null )
					_smartSym.TextColor = value;
			}
		}

		public override Color TextBackgroundColor
		{
			get
			{
				return ( _smartSym == null ) ? GetTextFormattingStyle().BackgroundColor : _smartSym.TextBackgroundColor;
			}
			set
			{
				base.TextBackgroundColor = value;
				if( _smartSym != null )
					_smartSym.TextBackgroundColor = value;
			}
		}

		//-----------------------------------

		public HorizontalJust HorzJust
		{
			get
			{
				// The setter always updates the cache, even when a SmartSym exists. The getter
				// reads the cache only while there is no SmartSym.
				return ( _smartSym == null ) ? _cachedHorzJust : _smartSym.HorzJust;
			}
			set
			{
				if( _smartSym != null )
					_smartSym.HorzJust = value;
				_cachedHorzJust = value;
			}
		}

		public VerticalJust VertJust
		{
			get
			{
				return ( _smartSym == null ) ? _cachedVertJust : _smartSym.VertJust;
			}
			set
			{
				if( _smartSym != null )
					_smartSym.VertJust = value;
				_cachedVertJust = value;
			}
		}
		private HorizontalJust	_cachedHorzJust;
		private VerticalJust	_cachedVertJust;
		/// <summary>
		/// Seeds the layout of a SmartSym created by GetSmartSym, and is refreshed from the bound
		/// SmartSym after each rebuild.
		/// </summary>
		private SmartSymLayout	_cachedSymbolLayout;

		internal void ResizeDuringSymbolate( float newHgt )
		{

			// Grows or shrinks the button, without changing width.
			newHgt += BoundingBox.Height - ClientRect.Height;	// add increment to current height
			Resize( _boundingBox.Width, (int)(newHgt + 0.5f) );
		}
		//-----------------------------------

		public SymbolReference SymbolRef
		{
			get 
			{ 
				if( _smartSym != null ) return _smartSym.SymbolRef;
				// A Group button with no bound SmartSym reports the first symbol found among its
				// SmartSym children. The setter further down is ignored when there is no SmartSym.
				return _buttonType == ButtonType.Group ? SymbolRefFromGroupButton() : null;
			}

			set 
			{ 
				if( _smartSym != null ) _smartSym.SymbolRef = value;
			}
		}

		public SmartSym SmartSymbol => _smartSym;

		private SymbolReference SymbolRefFromGroupButton()
		{
			// look at all children and return their image(s)
			if( _buttonType != ButtonType.Group ) return null;
			// Walks _children in order and skips SmartSym children whose SymbolRef is null.
			for( int i = 0; i < _children.Count; ++i )
			{
				SmartSym sym = _children[ i ] as SmartSym;
				if( sym != null && sym.SymbolRef != null ) return sym.SymbolRef;
			}
			return null;
		}

		//-----------------------------------

		public IImage Image
		{
			// Null, and the setter does nothing, when there is no SmartSym.
			get { return ( _smartSym == null ) ? null : _smartSym.Image; }
			set { if( _smartSym != null ) _smartSym.Image = value; }
		}

		public override SmartSymLayout SymbolLayout
		{
			// The same cache pattern as HorzJust: the setter always stores the layout, and the
			// getter uses the cache only without a SmartSym.
			get { return ( _smartSym == null ) ? _cachedSymbolLayout : _smartSym.SymbolLayout; }
			set 
			{ 
				if( _smartSym != null ) _smartSym.SymbolLayout = value; 
				_cachedSymbolLayout = value;
			}
		}

		public override bool MaintainAspect
		{
			// Defaults to true when there is no SmartSym.
			get { return _smartSym == null ? true : _smartSym.MaintainAspect; }
			set { if( _smartSym != null ) _smartSym.MaintainAspect = value; }
		}

        //-----------------------------------
        // Used to inhibit undesired increments of the usage counter.
        //
        public bool SuppressUsage
        {
            // Checked first in IncrementUsage; when true, a click leaves the usage count
            // unchanged.
            get;
            set;
        }

		//-----------------------------------

		public override ThemeEnumRef<ShapeType> Shape
		{
			get
			{
				return base.Shape;
			}
			set
			{
				base.Shape = value;

				// the smartsym rebuilds its live image when the shape changes
				if (_smartSym != null)
				{
					_smartSym.ResetLiveImage(false);
				}
			}
		}
		
		public object Tag 
		{ 
			get {return _Tag;}
			set {_Tag = value;}
		}

		public List<string> PredictionTags 
		{
			get { return _predictionTags; }
			// Load sets this from the tags element, CopyOrClone copies it into a new list, and
			// Save writes it only when it is non-null.
			set { _predictionTags = value; }
		}

		public override Size GetImageSize()
		{
			var imageRef = SymbolRef;
			// Uses the symbol's native pixel size when a symbol is found, including one from a
			// group child; otherwise the base size.
			return imageRef == null ? base.GetImageSize() : new Size( imageRef.NativeWidth, imageRef.NativeHeight );
		}

		//-----------------------------------

		public override bool Selectable
		{
			get
			{
				return HasCapability(Capability.Selectable);
			}
			set
			{
				// Selectability is stored as a capability flag. NotifyScanChange is called on
				// every assignment, even one that leaves the value unchanged.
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

		//-----------------------------------

		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			// This is an iterator, so IsPowerUser and _buttonType are read when the sequence is
			// enumerated. Power users edit the raw ButtonType, including phrase and char
			// predictors; other users get the picker projection.
			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef("ButtonType", AtomPropertyType.ButtonType);
			}
			else
			{
				yield return new AtomPropertyDef("ButtonTypeForPicker", AtomPropertyType.ButtonType);
			}

			if (_buttonType == ButtonType.Standard)
			{
				yield return new AtomPropertyDef("RichTextEditorMarkedUpText", AtomPropertyType.RichText);
				yield return new AtomPropertyDef("Shape", AtomPropertyType.Shape);
			}

			// A Standard button registers SymbolRef twice, once with the Symbol editor and once
			// with the SymEdit editor.
			if (_buttonType == ButtonType.Standard)
			{
				yield return new AtomPropertyDef("SymbolRef", AtomPropertyType.Symbol);
				yield return new AtomPropertyDef("SymbolRef", AtomPropertyType.SymEdit);
				yield return new AtomPropertyDef("MaintainAspect", AtomPropertyType.MaintainAspect);
				if (LWDataManager.IsPowerUser)
				{
					yield return new AtomPropertyDef( "Message", AtomPropertyType.Generic );
				}
			}

			if (_buttonType == ButtonType.Symbolate)
			{
				yield return new AtomPropertyDef("SymbolateProps", AtomPropertyType.Symbolate);
			}

			// A Group gets the group properties plus GroupScanType for power users, but no font
			// properties. Every other type gets font and colours.
			if (_buttonType == ButtonType.Group)
			{
				foreach (AtomPropertyDef propDef in GetGroupProps())
				{
					yield return propDef;
				}
				if (LWDataManager.IsPowerUser)
				{
					yield return new AtomPropertyDef("GroupScanType", AtomPropertyType.Generic);
				}
			}
			else
			{
				// Symbolate is offered no layout or justification, and UpdateSmartSymForButtonType
				// forces its horizontal justification to Center.
				if (_buttonType != ButtonType.Symbolate)
				{
					yield return new AtomPropertyDef("SymbolLayout", AtomPropertyType.SymLayout);
					yield return new AtomPropertyDef("HorzJust", AtomPropertyType.HorizontalJust);
					yield return new AtomPropertyDef("VertJust", AtomPropertyType.VerticalJust);
				}
				yield return new AtomPropertyDef("Font", AtomPropertyType.Font);
				yield return new AtomPropertyDef("TextColor", AtomPropertyType.FontColor);
				yield return new AtomPropertyDef("TextBackgroundColor", AtomPropertyType.FontBackgroundColor);
			}

			yield return new AtomPropertyDef("BkgImage", AtomPropertyType.BkgImage);

			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef("BkgImagePressed", AtomPropertyType.BkgImagePressed);
				yield return new AtomPropertyDef("BkgImageHot", AtomPropertyType.BkgImageHot);
				yield return new AtomPropertyDef( "BkgImageWrap", AtomPropertyType.BkgImageWrap );
			}

			yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor);
			yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient);
			yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor);
			yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor);
			yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth);
			yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle);
			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
			yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef("Selectable", AtomPropertyType.Selectable);
			yield return new AtomPropertyDef( XmlNode_Locked, AtomPropertyType.Locked );
			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef( XmlNode_Scannable, AtomPropertyType.Scannable );
				yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
			}
			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);
			// Hidden for predictors, whose AudioCue getter returns the button text.
			if (!IsPredictor)
			{
				yield return new AtomPropertyDef("AudioCue", AtomPropertyType.Generic);
			}
			yield return new AtomPropertyDef("DragType", AtomPropertyType.DragType );
			yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment );
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment );
			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef( XmlNode_DataBinding, AtomPropertyType.Generic );
			}
			yield return new AtomPropertyDef( XmlNode_ClientMargin, AtomPropertyType.ClientMargin );

			if (LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef( "PropertyLineLeading", AtomPropertyType.LineLeading );

				yield return new AtomPropertyDef( "HostOverrideSwipeStyle", AtomPropertyType.Generic );

				yield return new AtomPropertyDef( "HostOverrideScrollVisibility", AtomPropertyType.Generic );

				yield return new AtomPropertyDef( "HostOverrideScrollSize", AtomPropertyType.Generic );

				yield return new AtomPropertyDef( "Scrollable", AtomPropertyType.Generic );
				yield return new AtomPropertyDef( "SwipeStyle", AtomPropertyType.Generic );
				yield return new AtomPropertyDef( "ScrollVisibility", AtomPropertyType.Generic );
			}
		}


		public override ThemeClassType ClassType
		{
			get { return ThemeClassType.Button; }
		}


		//-----------------------------------
		//-- 
		//-----------------------------------
	    private readonly string _currentVersion = "1.0";

		/// <summary>
		/// With no rectangle given, the button is 50x50 at the origin.
		/// </summary>
		public Button(MainWindow mainWindow)
			: this(mainWindow, new Rectangle(0, 0, 50, 50))
		{
		}

		public Button(MainWindow mainWindow, Rectangle rect)
			: base(mainWindow)
		{
			// Selectable is on by default; Load can turn it off through the selectable element.
			Capabilities = Capability.Selectable | Capability.Editable 
				| Capability.Modifiable | Capability.AcceptChildren | Capability.Movable
				| Capability.Saveable | Capability.EditInPlace | 
				Capability.Swappable | Capability.Sizable;

			// Fill matches the default for non-group types; the ButtonType setter and GetSmartSym
			// switch to FreeForm for Group.
			_layoutType = AtomLayoutType.Fill;
			_boundingBox = rect;

			SuppressUsage = false;
		}
		
		public Button(MainWindow mainWindow, Rectangle rect, 
			ShapeType shapeType, Color bgColor, Color borderColor, int borderWidth)
			: this(mainWindow, rect)
		{
			// Applies the shape and colours with no gradient.
			QuickStyle(shapeType, bgColor, borderColor, borderWidth, ThemeGradient.None, Color.Transparent);			
		}

		public Button(MainWindow mainWindow, Rectangle rect, 
					  IImage bitmap,
					  string text, SmartSymLayout layout, TextFormatting formatting)
					  : this(mainWindow, rect)
		{
			_cachedSymbolLayout = layout;//store so that if layout is changed later, we know what it is set to

			// The SmartSym is sized to the current ClientRect, so the client margin is already
			// applied to it.
			_smartSym = new SmartSym(_mainWindow, ClientRect, bitmap, text, layout, formatting);
			AddChild(_smartSym);
		}

		public Button(MainWindow mainWindow, Rectangle rect, IImage bitmap,
					  Label label, SmartSymLayout layout)
					  : this(mainWindow, rect)
					  {
						   _cachedSymbolLayout = layout;//store so that if layout is changed later, we know what it is set to

						   _smartSym = new SmartSym(_mainWindow, ClientRect, bitmap, label, layout);
						   AddChild(_smartSym);
					  }

		public Button(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
			: this(mainWindow)
		{
			// Loads with the Standard type and no prediction tags unless the XML says otherwise.
			Load(node, bDisplay);
		}

		public Button(MainWindow mainWindow, XPathNavigator node, bool bDisplay, ButtonType overrideType, List<string> predictionTags)
			: this(mainWindow)
		{
			// overrideType becomes the starting type; a buttonType element in the XML replaces it.
			Load(node, bDisplay, overrideType, predictionTags);
		}

		/// <summary>
		/// Plain text from child label atoms - used in the SWI_CHUNK event.
		/// </summary>
		public override string ChunkText
		{
			get { return GetAllText(GetTextType.Plain, false, false, false);  }
		}

		/// <summary>
		/// Returns all the text of a button. This method is used with text data binding and on group buttons.
		/// </summary>
		/// <returns>The text of all the labels on the button.</returns>
		private string GetAllText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			// Collects Label atoms through ChildrenFind into a fresh list, so the list is never
			// null.
			List<Atom> labels = new List<Atom>();
			ChildrenFind(null, typeof(Label), true, labels);
			//No labels, there is no text to get. Return an empty string.
			if (labels == null || labels.Count == 0)
			{
				return "";
			}

			//order all the labels in top to bottom, left to right according their position on the screen
			labels.Sort( delegate( Atom a, Atom b )
			{
				// First top to bottom by Y
				if( a.ScreenRect.Top < b.ScreenRect.Top ) return -1;
				if( a.ScreenRect.Top > b.ScreenRect.Top ) return 1;

				// Then left to right by X
				return a.ScreenRect.Left - b.ScreenRect.Left;
				} );
			
			//Concatenate all the labels
			string allText = "";
			foreach (Atom labelAtom in labels)
			{
				Label label = labelAtom as Label;
				if (label != null)
				{
					// Texts are joined with no separator between labels.
					allText += label.GetText( type, includeFormatting, includeCode, includeSpeech );
				}
			}
			return allText;
		}

		
		public override TextFormatting GetTextFormattingStyle()
		{
			// The SmartSym's style wins; the base style is used only when there is none.
			if (_smartSym != null ) return _smartSym.GetTextFormattingStyle();
			return base.GetTextFormattingStyle ();
		}

		//----

		public void SetContent(SymbolReference symbolRef, string text )
		{
			// Does nothing without a SmartSym.
			if( _smartSym != null )
				_smartSym.SetContent( symbolRef, text );
		}

		public override bool IsBlankButton()
		{
			//only standard with symbolate atoms can be a blank button
			//group buttons are eliminated if they don't have any children
			//they can't really be blank buttons b/c of that child only behavior
			if (_buttonType == ButtonType.Group)
			{
				//we should actually have a child for the group style buttons
				return _children.Count <= 0;
			}
			
			if ((_buttonType == ButtonType.Standard) || (_buttonType == ButtonType.Symbolate))
			{
				// Standard and Symbolate are blank when they have no SmartSym, or a SmartSym with
				// empty text and no image. Predictor types never count as blank.
				if (_smartSym == null) return true;
				if (_smartSym.Text.Length > 0) return false;
				if (_smartSym.Image != null) return false;

				//it's blank
				return true;
			}
			
			//this check doesn't apply for other button types
			return false;
		}
		public override void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
		{
			// A Group defers to the base implementation. Every other type adds only the button
			// itself, not its SmartSym child.
			if (_buttonType == ButtonType.Group)
			{
				base.RecurAddingDesignModeAtoms(ref atoms);
			}
			else
			{
				atoms.Add(this);
			}
		}


		//----

		public bool DoAutoSymbol()
		{
			// Only Standard buttons auto-symbolize.
			return _buttonType == ButtonType.Standard;
		}

		//----

		public void QuickStyle(ShapeType shapeType, Color bgColor, Color borderColor, int borderWidth,
			ThemeGradient gradient, Color gradientColor)
		{
			_propHelper.QuickStyle(shapeType, bgColor, borderColor, borderWidth, gradient, gradientColor);
		}

		//Functions

		public override bool Load(XPathNavigator node, bool bDisplay)
		{
			// The public load starts as Standard with no tags.
			return Load(node, bDisplay, ButtonType.Standard, null);
		}

		private bool Load(XPathNavigator node, bool bDisplay, ButtonType overrideType, List<string> predictionTags)
		{
			// These are defaults; elements read in the loop below may replace both.
			_buttonType = overrideType;
			PredictionTags = predictionTags;

			bool bOldLayout = false;
			ButtonLayout oldLayout = ButtonLayout.BottomCenter;
			bool bOldAutoLayout = false;
			foreach (XPathNavigator atomNav in node.SelectChildren(XPathNodeType.Element))
			{
				string name = atomNav.Name;
				if (string.Equals(name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					// While the base element loads, any GetSmartSym call reached from it, for
					// instance through OnUpdateLayout, returns at once. The single rebuild happens
					// after the loop, once the type is known.
					_inGetSmartSym = true;
					base.Load(atomNav, bDisplay);
					_inGetSmartSym = false;
					continue;
				}

				string strVal = atomNav.GetAttribute(XmlAttr_Value, string.Empty);
				if (string.Equals(name, "Layout", StringComparison.OrdinalIgnoreCase))
				{
					// A legacy Layout element: its value maps to ButtonLayout (BottomCenter if
					// unparsable), and its enable attribute sets the auto-layout flag (false if
					// missing).
					bOldLayout = true;
					oldLayout = (ButtonLayout)TextConverter.Enum(typeof(ButtonLayout), strVal, ButtonLayout.BottomCenter);

					bOldAutoLayout = TextConverter.Bool( atomNav.GetAttribute( "enable", string.Empty ), false );
					continue;
				}
				if( string.Equals( name, "buttonType", StringComparison.OrdinalIgnoreCase ) )
				{
					// The legacy value "normal" is read as Standard, and unknown values also fall
					// back to Standard. overrideType is updated too, so a legacy migration in
					// GetSmartSym uses the type from the XML.
					if( string.Equals( strVal, "normal", StringComparison.OrdinalIgnoreCase ) ) strVal = "Standard";
					overrideType = _buttonType = (ButtonType)TextConverter.Enum(typeof(ButtonType), strVal, ButtonType.Standard);
					continue;
				}
				if (string.Equals(name, "tags", StringComparison.OrdinalIgnoreCase))
				{
					PredictionTags = TextConverter.StringList( strVal );
					continue;
				}
				if( string.Equals( name, "selectable", StringComparison.OrdinalIgnoreCase ) )
				{
					// An unparsable value turns selection off.
					Selectable = TextConverter.Bool( strVal, false );
					continue;
				}
				if( string.Equals( name, "clipcontent", StringComparison.OrdinalIgnoreCase ) )
				{
					// Falls back to Fit when the value cannot be parsed.
					_clipContent = (ThemeClipContent)TextConverter.Enum(typeof(ThemeClipContent), strVal, ThemeClipContent.Fit);
					continue;
				}
			}

			// Binds or creates the SmartSym, applying any legacy layout found above, then applies
			// the type-specific padding. The method always returns true.
			GetSmartSym( bOldLayout, oldLayout, bOldAutoLayout, overrideType );
			UpdateSmartSymForButtonType();
			// done with any stuff that got set during the load

			return true;
		}

		private void UpdateSmartSymForButtonType()
		{
			// For Symbolate this relies on GetSmartSym having created a SmartSym. The label is set
			// up for symbolation, padded and centred.
			if( _buttonType == ButtonType.Symbolate )
			{
				_smartSym.InitLabelForSymbolate( this );
				_smartSym.SetPadding( new AtlasPadding( SYMBOLATE_PADDING ) );
				_smartSym.HorzJust = HorizontalJust.Center;	/* override default horz just*/
			}
			else if( _smartSym != null )
			{
				// Every other type gets default padding and its text desymbolated, undoing a
				// previous Symbolate setup.
				_smartSym.SetPadding( new AtlasPadding() );
				_smartSym.Desymbolate();
			}
		}

		public override void Save(XmlWriter writer)
		{
			// The button's own values are written as child elements before the nested base data.
			// Load accepts them in any order and hands the child matching the base
			// XmlNode_ObjectProp to base.Load.
			writer.WriteStartElement(XmlNode_Object);			
			writer.WriteAttributeString("version", _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			Atom.WriteXmlValue(writer, "clipcontent", _clipContent.ToString());
			Atom.WriteXmlValue(writer, "buttonType", _buttonType.ToString());
			Atom.WriteXmlValue(writer, "selectable", Selectable.ToString());
			if (PredictionTags != null)
			{
				Atom.WriteXmlValue( writer, "tags", TextConverter.ToString( PredictionTags ) );
			}

			base.Save(writer);
			writer.WriteEndElement();
		}

		//CopyOrClone
		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy )
		{
			// A source that is not a Button is ignored entirely, base state included.
			var sourceButton = sourceAtom as Button;
			if (sourceButton == null) return;

			_buttonType = sourceButton._buttonType;
			// Tags are copied into a new list so the two buttons never share one. The type is set
			// before the base copy so that GetSmartSym afterwards binds _smartSym to the copied
			// child using the copied type.
			PredictionTags = sourceButton.PredictionTags == null ? null : new List<string>( sourceButton.PredictionTags );

			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
			GetSmartSym();
		}

		private SmartSymLayout ConvertLayout(ButtonLayout layout)
		{
			// convert from old enum to new one
			if (layout == ButtonLayout.BottomCenter) return SmartSymLayout.BottomCenter;
			if (layout == ButtonLayout.BottomLeft) return SmartSymLayout.BottomCenter;
			if (layout == ButtonLayout.BottomRight) return SmartSymLayout.BottomCenter;

			if (layout == ButtonLayout.LabelLeftSymbolRight) return SmartSymLayout.LabelLeftSymbolRight;
			if (layout == ButtonLayout.LabelOnlyCenter) return SmartSymLayout.LabelOnlyCenter;
			if (layout == ButtonLayout.LabelOnlyLeft) return SmartSymLayout.LabelOnlyCenter;
			if (layout == ButtonLayout.LabelOnlyRight) return SmartSymLayout.LabelOnlyCenter;
			if (layout == ButtonLayout.LabelRightSymbolLeft) return SmartSymLayout.LabelRightSymbolLeft;

			if (layout == ButtonLayout.SymbolOnly) return SmartSymLayout.SymbolOnly;

			if (layout == ButtonLayout.TopCenter) return SmartSymLayout.TopCenter;
			if (layout == ButtonLayout.TopLeft) return SmartSymLayout.TopCenter;
			if (layout == ButtonLayout.TopRight) return SmartSymLayout.TopCenter;

			return SmartSymLayout.BottomCenter;
		}

        /// <summary>
        /// Re-entrancy guard for GetSmartSym, also held by Load while the base element loads.
        /// </summary>
        private bool _inGetSmartSym;
		/// <summary>
		/// A snapshot of a removed SmartSym's style and marked-up label, taken in
		/// OnBeforeRemoveChild and applied once to the next SmartSym added to a Standard button.
		/// </summary>
		private AtomStyle _cachedSymStyle;
		private string _cachedSymLabel;

		private void GetSmartSym()
		{
			// Runs with no legacy migration; overrideType is unused when isOldLayout is false.
			GetSmartSym( false, ButtonLayout.BottomCenter, false, ButtonType.Standard );
		}
		
		private void GetSmartSym(bool isOldLayout, ButtonLayout oldLayout, bool oldAutoLayout, ButtonType overrideType)
		{
			if (_inGetSmartSym) return;
			_inGetSmartSym = true;

			// The binding is rebuilt from the children every time. For Group it stays null.
			_smartSym = null;

			SmartSymLayout newSmartSymLayout = _cachedSymbolLayout;//start from last layout that was set

			// An enabled legacy layout keeps overrideType with Fill layout. A disabled one becomes
			// a Group with FreeForm layout and therefore skips the SmartSym binding below.
			if (isOldLayout)
			{
				if (oldAutoLayout)
				{
					// migrate from automatic layout to Group
					_buttonType = overrideType;
					_layoutType = AtomLayoutType.Fill;
				}
				else
				{
					// migrate from new layout to Freeform, since new layouts can input smartsym and label
					_buttonType = ButtonType.Group;
					_layoutType = AtomLayoutType.FreeForm;
				}
				newSmartSymLayout = ConvertLayout(oldLayout);
			}

			// see if this should be a smartsym
			if (_buttonType != ButtonType.Group)
			{
				Label label = null;
				bool hasSomethingElse = false;

				if (_children.Count > 0)
				{
					// get the first smartsym and the first label in case they are out of order
					foreach (Atom child in _children)
					{
						// The first SmartSym anywhere in the list becomes _smartSym. Every other
						// child sets hasSomethingElse. For example, [Label L, SmartSym S, Picture
						// P] binds S, clones L and marks the list for cleanup, which removes L and
						// P.
						if (_smartSym == null)
						{
							// not smartsym yet
							_smartSym = child as SmartSym;
							if (_smartSym == null) hasSomethingElse = true;
						}
						else
						{
							hasSomethingElse = true;
						}
						if (!IsPredictor && label == null)
						{
							// not label yet
							label = child as Label;
							if (label != null)
							{
								// The label is cloned because the original is about to be removed
								// with the other children. Predictors take no label.
								label = (Label)label.Clone();
							}
						}
					}
				}

				bool bOldLayoutEnabled = LayoutEnabled;
				// Layout is switched off while children are removed and added, and the previous
				// setting is restored at the end.
				LayoutEnabled = false;

				if (hasSomethingElse)
				{
					RemoveChildrenExcept( _smartSym, false, true );
				}

				if (_smartSym == null)
				{
					// With no SmartSym found, a new one is made from the client rectangle, the
					// cloned label (possibly null), the cached layout and the button style.
					// AddChild runs OnAddChild, so a Standard button also gets back any cached
					// style and label.
					_smartSym = new SmartSym(_mainWindow, ClientRect, label, newSmartSymLayout, GetTextFormattingStyle() );
					_smartSym.GenerateUniqueId(false);
					AddChild(_smartSym);
				}
				else if (isOldLayout)
				{
					// An existing SmartSym gets the cloned label and the converted legacy layout,
					// and the children are laid out again.
					if (!IsPredictor && label != null)
					{
						// set the new label and the layout but do not use the layout from the style
						_smartSym.SetContent(label, newSmartSymLayout);
					}

					LayoutChildren();
				}

				_cachedSymbolLayout = _smartSym.SymbolLayout;

				_smartSym.Visible = true;

				// In design mode a predictor shows a placeholder image and its translated type
				// name in place of real predictions.
				if (IsPredictor && MainWindow.Mode == ApplicationMode.Design)
				{
					//if it's the designer draw the word prediction lb for these buttons
					_smartSym.Image = ImageFactory.LoadFromResource("Symbol72");
					if (_buttonType == ButtonType.WordPredictor)
					{
						_smartSym.Text = TranslationService.Instance.Translate(new TranslatableString("editor.genericEnum.ButtonTypeForPicker.WordPredictor", "Word Predictor"));			
					}
					else if (_buttonType == ButtonType.PhrasePredictor)
					{
						_smartSym.Text = TranslationService.Instance.Translate(new TranslatableString("editor.genericEnum.ButtonTypeForPicker.PhrasePredictor", "Phrase Predictor"));			
					}
					else
					{
						_smartSym.Text = TranslationService.Instance.Translate(new TranslatableString("editor.genericEnum.ButtonTypeForPicker.CharPredictor", "Char Predictor"));			
					}
				}

				LayoutEnabled = bOldLayoutEnabled;
			}

			// done with any stuff that got set during the method
			_inGetSmartSym = false;

		}

		protected override void OnUpdateLayout()
		{
			// The SmartSym is rebound before the base lays out the children.
			GetSmartSym();
			base.OnUpdateLayout ();
		}

		protected override bool OnBeforeRemoveChild( Atom childToRemove )
		{
			if( _smartSym != null )
			{
				// A null argument also takes the snapshot but keeps _smartSym. Removing the bound
				// child takes the snapshot and then unbinds it.
				if( _smartSym == childToRemove || childToRemove == null )
				{
					_cachedSymStyle = _smartSym.CopyStyle();
					_cachedSymLabel = _smartSym.GetText( GetTextType.DocumentMarkup, true, true, true );

					if( _smartSym == childToRemove )
						_smartSym = null;
				}
			}
			return base.OnBeforeRemoveChild( childToRemove );
		}

		protected override void OnAddChild(Atom newChild)
		{
			//for standard buttons put the cached stuff away if needed
			if( _buttonType == ButtonType.Standard )
			{
				SmartSym smartSym = newChild as SmartSym;
				if( smartSym != null && _cachedSymStyle != null )
				{
					if ( string.IsNullOrEmpty( smartSym.GetText( GetTextType.Plain, false, false, false ) ) && !string.IsNullOrEmpty( _cachedSymLabel ) )
					{
						smartSym.SetText( _cachedSymLabel, false, SymbolateType.Default );
					}

					smartSym.PasteStyle( _cachedSymStyle );
					_cachedSymLabel = null;
					_cachedSymStyle = null;
				}
			}
			base.OnAddChild(newChild);
		}

		protected override bool CanAddChild( Atom child, Type type )
		{
			//only standard buttons can add SmartSym childs
			//only group buttons can add other childs
			if( _buttonType == ButtonType.Standard )
			{
				// Standard accepts only SmartSym children, Group accepts whatever the base allows,
				// and every other type refuses all children.
				if( type != typeof( SmartSym ) ) return false;
			}
			else if( _buttonType != ButtonType.Group ) return false;

			return base.CanAddChild( child, type );
		}
		
		public override Capability FilterChildCaps( Atom childAtom, Capability eCapabilities )
		{
			// Inside a non-group button the SmartSym cannot be removed, selected, messaged, moved
			// or sized. Outside design mode it also loses ShowOnScreen; a Group leaves its
			// children's capabilities as they are.
			if( _buttonType != ButtonType.Group )
			{
				// smartsym won't be autosized and gets more capabilities in design mode
				eCapabilities &= ~( Capability.CanRemove | Capability.Selectable | Capability.Message | Capability.Movable | Capability.Sizable );
				if( Mode != ApplicationMode.Design )
				{
					eCapabilities &= ~Capability.ShowOnScreen;
				}
			}
			return eCapabilities;
		}


		//-----------------------------------
		//-- style
		//-----------------------------------

		public override AtomStyle CopyStyle()
		{
			AtomStyle style;
			if( _smartSym != null )
			{
				// The style comes from the SmartSym but is retagged with the button's theme class,
				// subclass and a clone of its theme properties. The result carries the button's
				// look together with the SmartSym's text formatting.
				style = _smartSym.CopyStyle();
				style.ThemeClass = ClassType;
				style.ThemeSubClassId = (ThemeSubClassId)SubClassId;
				style.ThemeProp = (ThemeProp)_propHelper.Clone();
			}
			else
			{
				style = base.CopyStyle();
			}
			return style;
		}

		public override void OnPasteStyle( AtomStyle style )
		{
			if( style == null ) return;
			// The SmartSym takes the style first, then the base applies it to the button; a null
			// style is ignored.
			if( _smartSym != null ) _smartSym.OnPasteStyle( style );
			base.OnPasteStyle ( style );
		}
		
		public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
		{
			if (!bInDesignMode && Selectable)
			{
				cursor = AtomCursors.Hand;
			}
			else if (bInDesignMode)
			{
				// In design mode the I-beam appears only over SmartSym text and also marks the
				// point as editable. Predictors, and buttons without a bound SmartSym, leave the
				// cursor unchanged.
				if ((_buttonType == ButtonType.Symbolate) || (_buttonType == ButtonType.Standard) || 
					(_buttonType == ButtonType.Group))
				{
					if ((_smartSym != null) && _smartSym.LocalPointInText(LocalToClient(p), true))
					{
						cursor = AtomCursors.IBeam;
						bInEditableArea = true;
					}
				}
			}
		}

		//-----------------------------------

		public override bool CanExecute()
		{
			return CanExecute( IsPredictor );
		}

		public override bool DoesTheTextFit(int inSoManyLines)
		{
			// Reports false when there is no SmartSym.
			if (_smartSym == null) return false;
			return _smartSym.DoesTheTextFit(inSoManyLines);
		}

		//-----------------------------------

		public override Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
		{
			// Only the SmartSym can be edited in place; null means nothing was opened.
			if( _smartSym != null ) return _smartSym.EditInPlace( eCmd, p );
			return null;
		}

		//-----------------------------------

		public override void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, 
			Color highlightColor1, TTSRangeHighlightType highlightStyle2, Color highlightColor2, SoundFinishedCallback finishedCallback)
		{
			// Does nothing without a SmartSym.
			if (_smartSym != null)
			{
				_smartSym.ReadAndHighlightYourText(hType, highlightStyle1, highlightColor1, 
					highlightStyle2, highlightColor2, finishedCallback);
			}
		}

		//-----------------------------------
		//-- text insertion
		//-----------------------------------

		public void InsertLabel()
		{
			if( _mainWindow == null ) return;

			// A predictor inserts through DoPredictorInsertion, ignoring any Selected script.
			if( IsPredictor )
				DoPredictorInsertion( false);
			else
			{
				MessageWindow		msgWnd;
				String				theText;
				
				msgWnd = _mainWindow.GetTextInsertionWindow();
				if (msgWnd == null) return;
				
				theText = GetAllText( GetTextType.Speaking, false, false, true );

				// don't do insertion if there's nothing there
				if( theText != null && theText.Length > 0 )
				{
					SymbolReference symbolRef = null;
					// When the main window accepts symbol insertion and the button has no symbol
					// with a valid id, the text goes in as typed text followed by a space.
					if( _mainWindow.DoSymbolButtonTextInsertion( true, theText ) )
					{
						// Cloned so the message window gets its own reference.
						if( SymbolRef != null ) symbolRef = SymbolRef.Clone();
						if( symbolRef == null || symbolRef.HasValidId == false )
						{
							// there's no symbol for this label, insert as typed text
							msgWnd.InsertText( theText, false, SymbolateType.Default );
							msgWnd.SmartAddSpace();
							return;
						}
					}

					string phoneticText;
					// symbolRef is still null when symbol insertion was declined, so the text is
					// resolved with the no-symbol flag set.
					theText = MessageWindow.ResolveEmbeddedSlots( _mainWindow, theText, symbolRef, symbolRef == null, out phoneticText );
					_mainWindow.InsertMsgWndText( theText, phoneticText );
					msgWnd.SmartAddSpace();
				}
			}
		}

		public void InsertSymbol()
		{
			if( _mainWindow == null ) return;

			MessageWindow		msgWnd;
			String				theText;
			
			msgWnd = _mainWindow.GetTextInsertionWindow();
			if (msgWnd == null) return;
				
			theText = GetAllText( GetTextType.Speaking, false, false, true );

			// An open system keyboard, or text that ContainsIllegalButtonText flags, falls back to
			// InsertLabel.
			if( _mainWindow.KeyboardManager.IsSystemKeyboardOpen() 
				|| MessageWindow.ContainsIllegalButtonText(theText))
			{
				InsertLabel();
				return;
			}

			// if the text is empty we might be in a bar button and the symbol ref of _smartsym could be null
			if( string.IsNullOrEmpty(theText))
			{
				// Empty text inserts the symbol alone. With no symbol either, nothing is inserted.
				if (SymbolRef != null)
				{
					_mainWindow.InsertMsgWndSymbol( SymbolRef.Clone(), "", false, true, null, null);
				}
			}
			else	// there was some text
			{
				if( SymbolRef != null )
				{
					string phoneticText;
					theText = MessageWindow.ResolveEmbeddedSlots( _mainWindow, theText, SymbolRef.Clone(), false, out phoneticText );
					_mainWindow.InsertMsgWndText( theText, phoneticText);
					msgWnd.SmartAddSpace();
				}
				else
				{
					// Text without a symbol is handled by InsertLabel.
					InsertLabel();
				}

			}
		}

		public void InsertPictureSpeech( string speechText )
		{
			if( _mainWindow == null ) return;

			string theText = GetAllText( GetTextType.Speaking, false, false, true );

			// With symbol insertion on and a symbol present, the symbol goes in with the label
			// text and speechText. Without a symbol the resolved label text goes in. With symbol
			// insertion off, speechText is used as both the text and its phonetic form.
			if( _mainWindow.DoSymbolButtonTextInsertion( false, theText ) )
			{
				if( SymbolRef != null )
				{
					if( theText == null ) theText = "";
					_mainWindow.InsertMsgWndSymbol(SymbolRef.Clone(), theText, false, true, null, speechText );
				}
				else	// no picture, try something else
				{
					string phoneticText;
					theText = MessageWindow.ResolveEmbeddedSlots( _mainWindow, theText, null, true, out phoneticText );
					_mainWindow.InsertMsgWndText( theText, phoneticText );
				}
			}
			else
			{
				_mainWindow.InsertMsgWndText( speechText, speechText );
			}
		}

		public void InsertPictureSound( string soundId )
		{
			if( _mainWindow == null ) return;

			string theText = GetAllText( GetTextType.Speaking, false, false, true );

			// With symbol insertion off, the sound's encoded markup is inserted as text with no
			// phonetic form. Otherwise the symbol carries soundId, or the resolved text is used
			// when there is no symbol.
			if( _mainWindow.DoSymbolButtonTextInsertion( false, theText ) == false )
			{
				string phoneticText = SoundChunk.EncodeMarkup( soundId );
				_mainWindow.InsertMsgWndText( phoneticText, "" );
			}
			else if( SymbolRef != null )
			{
				if( theText == null ) theText = "";
				_mainWindow.InsertMsgWndSymbol( SymbolRef.Clone(), theText, false, true, soundId, null );
			}
			else	// no picture, try something else
			{
				string phoneticText;
				theText = MessageWindow.ResolveEmbeddedSlots( _mainWindow, theText, null, true, out phoneticText );
				_mainWindow.InsertMsgWndText( theText, phoneticText );
			}

			// The sound plays after whichever insertion branch ran.
			_mainWindow.SoundManager.PlaySound(_mainWindow.ProjectContext.MediaManager, soundId );
		}

		//-----------------------------------
		//-- message related methods
		//-----------------------------------

		protected void SetState(ControlState newState)
		{
			// Repaints only on a real change, so repeated mouse moves in the same state cost
			// nothing.
			if (_state != newState)
			{
				_state = newState;
				Invalidate();
			}
		}

		
		public override void OnMouseEnter(MouseEventArgs e)
		{
			//we are depending on settingscache to cache our setting to improve performance
			if( AppMngr.SettingsCache.ShowHoverState ) SetState( ControlState.Hot );
			base.OnMouseEnter(e);
		}

		public override void OnMouseLeave()
		{
			// Hover ends as Normal whatever the previous state was.
			SetState(ControlState.Normal);
			base.OnMouseLeave();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			// Records the press and sets MouseCapture, which is cleared again on release. The base
			// handler is not called.
			_mouseDown = true;
			MouseCapture = true;
			SetState(ControlState.Pressed);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			// A release with no preceding press on this button is ignored.
			if (!_mouseDown)
			{
				return;
			}

			_mouseDown = false;
			MouseCapture = false;
			SetState(ControlState.Normal);

			// A click counts only if the release is inside LocalRect, so pressing, dragging out
			// and releasing selects nothing.
			if (LocalRect.Contains(e.Location))
			{
				OnClicked(e);
			}
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			// Only while pressed, the state follows the pointer: Pressed inside the bounds, Normal
			// outside.
			if (!_mouseDown)
			{
				return;
			}

			Rectangle rect = LocalRect;
			ControlState newState;
			if (rect.Contains(e.Location))
			{
				newState = ControlState.Pressed;
			}
			else
			{
				newState = ControlState.Normal;
			}

			SetState(newState);
		}

		private bool InsertPredictionSymbols()
		{
			// The MsgWndUseSymbols setting defaults to true when it is absent.
			return LWDataManager.Settings.GetBoolean("MsgWndUseSymbols", true);
		}

		private void DoPredictorInsertion( bool checkScript)
		{
			if( !IsPredictor )
				return;

			string script = Events[ ScriptEventType.Selected ];

			// From a click (checkScript true), insertion happens only when no Selected script
			// exists, so a script takes precedence. From InsertLabel it always happens.
			if( _smartSym != null && ( checkScript == false || string.IsNullOrEmpty( script ) ) )
			{
				string text = Text;
				if( text.Length > 0 )
				{
					// Only WordPredictor inserts here; PhrasePredictor and CharPredictor insert
					// nothing in this method.
					if( _buttonType == ButtonType.WordPredictor )
					{
						// The symbol is used only when the setting allows it, a symbol exists and
						// the main window accepts symbol insertion. Otherwise the text is inserted
						// with a null symbol.
						if( InsertPredictionSymbols() && _smartSym.SymbolRef != null && _mainWindow.DoSymbolButtonTextInsertion( true, text ) )
						{
							_mainWindow.InsertMsgWndSymbol( _smartSym.SymbolRef, text, true, true, null, text );
						}
						else	// don't do symbol insertion, or the symbol wasn't good
						{
							_mainWindow.InsertMsgWndSymbol( null, text, true, true, null, text );
						}
					}
				}
			}

		}
		
		protected virtual void OnClicked( MouseEventArgs args )
		{
			// Order: usage count, OnButtonSelect subscribers, predictor insertion, then the
			// Selected script.
			IncrementUsage();

			if (OnButtonSelect != null)
			{
				OnButtonSelect(this, args);
			}

			DoPredictorInsertion( true );

			HandleEvent(ScriptEventType.Selected);
		}

		protected void IncrementUsage()
		{
			if( !SuppressUsage )  // If this instance has been configured to suppress usage...
				if( AppMngr.SettingsCache.RecordButtonUsage )		// get tracking from preferences
				{
					Page		thePage;

					thePage = PageOf();
					// Usage is counted only for pages whose location is ProjectManager.
					if( ( thePage != null ) && ( thePage.Location == Page.PageLocation.ProjectManager ) )
					{
						// make sure it has an id, if not, set one and resave
						if (!HasUniqueId())
						{
							// A button without an id gets one, and the page is saved before
							// counting, so the stored id matches the usage key.
							GenerateUniqueId( false );
							thePage.Save();
						}
						LWDataManager.Usage.Increment( thePage.PageId, UniqueId );
					}
				}
		}

		public override void OnDragEnter(DragEventArgs e)
		{
			// Predictors refuse every drop.
			if( IsPredictor )
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			IDataObjectHelper data = e.Data;
			// While a system dialog is open, only an image is accepted, and only when
			// AcceptDragImageInSysMenu is set.
			if( _mainWindow.InSystemDialog() )
			{
				if( AcceptDragImageInSysMenu && data.HasImage() )
				{
					e.Effect = DragDropEffects.Copy;
					return;
				}
				e.Effect = DragDropEffects.None;
				return;
			}

			if( data.HasImage() || data.HasText() || data.HasVideo() || data.HasSound() )
			{
				e.Effect = DragDropEffects.Copy;
				return;
			}
			e.Effect = DragDropEffects.None;
		}

		public override void OnDragDrop(DragEventArgs e)
		{
			IDataObjectHelper data = e.Data;

			if( _mainWindow.InSystemDialog() )
			{
				// The same system-dialog rule is applied again on drop.
				if (!AcceptDragImageInSysMenu || !data.HasImage())
					return;
			}

			Page page = PageOf();
			if (page == null) return;

			SymbolReference symbol = null;
			string text = null;

			// do this first so that undo/resave captures a state b4 drop
			MainWindowHost.OnPrePageEdit(page, "Drag & Drop");

			bool success = false;
			// An image wins. A symbol reference or text is read only when no image was dropped,
			// and both can be taken together.
			if( data.HasImage() )
			{
				symbol = data.ToSymbolRef(MainWindow.MediaManager);
				success = true;
			}
			else
			{
				if( data.HasType( typeof( SymbolReference ) ) )
				{
					symbol = new SymbolReference( (SymbolReference)data.GetData( typeof( SymbolReference ) ), MainWindow.MediaManager );
					success = true;
				}
				if( data.HasText() )
				{
					text = data.GetTextContent();
					success = true;
				}
			}

			if( success )
			{
				if (_smartSym != null)
				{
					// An existing SmartSym receives only the symbol, which is null when only text
					// was dropped; the dropped text is not applied here.
					_smartSym.SymbolRef = symbol;
				}
				else
				{
					// create a new symbol that doesn't overlap the UI
					Rectangle newSymbolBounds = ClientRect;

					// Without a bound SmartSym, as in a Group, a new child is made. Its bounds are
					// the client rectangle clamped to the symbol's native size; for example, a
					// 100x80 client with a 64x120 symbol gives 64x80.
					if (symbol != null)
					{
						if (symbol.NativeWidth < newSymbolBounds.Width)
						{
							newSymbolBounds.Width = symbol.NativeWidth;
						}
						if (symbol.NativeHeight < newSymbolBounds.Height)
						{
							newSymbolBounds.Height = symbol.NativeHeight;
						}
					}

					SmartSym newSymbol = new SmartSym(_mainWindow, 
													  newSymbolBounds,
													  symbol,
													  text, (string.IsNullOrEmpty(text)) ? SmartSymLayout.SymbolOnly : SmartSymLayout.BottomCenter,
				                                      null);

					// The new child is centred on the drop point, converted to screen coordinates,
					// and placed at the position GetInsertPos chooses.
					var newSymScreenRect = new Rectangle( e.X - newSymbol.BoundingBox.Width / 2, e.Y - newSymbol.BoundingBox.Height / 2, 
														newSymbol.BoundingBox.Width, newSymbol.BoundingBox.Height );
					ClientToScreen(ref newSymScreenRect);

					var p2 = GetInsertPos( newSymScreenRect );

					InsertAtPos(newSymbol, p2, null);
					newSymbol.Name = Guid.NewGuid().ToString();
				}
				Invalidate();
			}

			// Sound and video are handled whether or not a symbol or text was taken. Each becomes
			// a PlaySound or PopupVideo action appended to the Selected event through an embedded
			// media link.
			if( data.HasSound() )
			{
				// add import of audio
				string sound = data.GetSound();
				if( !string.IsNullOrEmpty( sound ) )
				{
					Events.AppendActionToEvent( ScriptEventType.Selected,
						"PlaySound(\"" + MainWindow.MediaManager.CreateEmbeddedLink( sound, null, EmbeddingLinkCreateOptions.None ) + "\")" );
				}
			}
			if( data.HasVideo() )
			{
				// add import of video
				string video = data.GetVideo();
				if( !string.IsNullOrEmpty( video ) )
				{
					Events.AppendActionToEvent( ScriptEventType.Selected,
						"PopupVideo(\"" + MainWindow.MediaManager.CreateEmbeddedLink( video, null, EmbeddingLinkCreateOptions.None ) + "\")" );
				}
			}
			MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
		}

		//-----------------------------------
		//-- misc
		//-----------------------------------

		public override string ToString()
		{
			// For example: Button (name) "text", with empty quotes when there is no SmartSym.
			return GetType().Name + " (" + Name +") \"" + Text + "\"";
		}
		

        //Fields

        private bool _disposed;

        private object _Tag;

        protected ControlState _state;
		
		/// <summary>
		/// Set on press and cleared on release; it gates both OnMouseMove and OnMouseUp.
		/// </summary>
		protected bool _mouseDown;

		/// <summary>
		/// Load, CopyOrClone and GetSmartSym write this field directly, bypassing the content
		/// clearing done by the ButtonType setter.
		/// </summary>
		protected ButtonType _buttonType;
		
		//the content
		protected SmartSym _smartSym;
        
        private List<string> _predictionTags;//used by standard button groups and a group that has been converted to multi-tag predictor (the tags should go up to parent atom)

		protected bool AcceptDragImageInSysMenu = false;//this is used when a button must accept a dragged image
														//while a system menu is open

        protected bool _centerUsageCount; //this determines whether to center the numbers showing the usage count. Defaults to false.
	
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
            if (!_disposed)
            {
                _disposed = true;
            }
		}
	}
}
