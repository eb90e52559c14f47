using System;
//====================================================================================
using System.Drawing;
//====================================================================================
using Common.Base.DataTypes;
using PelteMex.AseActionCommon;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    /*************************************************************************
    * enum MultipleChoiceLayout
    *************************************************************************/
    /// <summary>
    /// How to layout atoms in a Multiple Choice Question.
    /// </summary>
    public enum MultipleChoiceLayout
    {
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so inserting a member shifts
        /// every value after it and changes the meaning of any stored integer.
        /// </summary>
        QuestionLeftOfAnswers,
        QuestionRightOfAnswers,
        QuestionAboveAnswers,
        QuestionBelowAnswers
    }
    /*************************************************************************
    * enum OnSelectType
    *************************************************************************/
    public enum OnSelectType
    {
        /// <summary>
        /// Down, Up and Cancel are 0, 1 and 2. Cancel marks a selection that ends without
        /// completing, kept apart from Up.
        /// </summary>
        Down,
        Up,
        Cancel
    }
    /*************************************************************************
    * enum ResizeFramePartType
    *************************************************************************/
    /// <summary>
    /// Determines which resize frame part is being rendered.
    /// </summary>
    public enum ResizeFramePartType
    {
        /// <summary>
        /// The eight edge and corner handles come first in clockwise order from the upper left.
        /// Intermediate follows them as value 8.
        /// </summary>
        UpperLeft,
        UpperMiddle,
        UpperRight,
        MiddleLeft,
        MiddleRight,   
        LowerLeft,
        LowerMiddle,
        LowerRight,
        Intermediate
    }
    /*************************************************************************
    * ResizeMode enum
    *************************************************************************/
    /// <summary>
    /// ResizeMode specifies which part of a resize frame we're interacting with.
    /// </summary>
    public enum ResizeMode
    {
        /// <summary>
        /// ResizeNone is 0, so a default-initialized ResizeMode means no handle is engaged. The
        /// compass values then run clockwise from NW (1) to W (8).
        /// </summary>
        ResizeNone,
        ResizeNW,
        ResizeN,
        ResizeNE,
        ResizeE,
        ResizeSE,
        ResizeS,
        ResizeSW,
        ResizeW,
    };
    /// <summary>
    /// The values are single bits, so items can combine them. GroupScan sits at 0x1000, which
    /// leaves room for more low bits without overlap.
    /// </summary>
    [Flags]
    public enum ScreenModelFlags
    {
        /// <summary>The model item is selectable.</summary>
        Selectable            = 0x0001,
        /// <summary>The model item is draggable.</summary>
        DragSource            = 0x0002,
        /// <summary>The model item can receive drag and drop input.</summary>
        DragTarget            = 0x0004,
        GroupScan             = 0x1000,
    };
    /// <summary>
    /// None is 0 so an item with no flags tests false against every other bit. IsGroup through
    /// IsTarget each hold one distinct bit.
    /// </summary>
    [Flags]
    public enum ScreenModelItemFlags
    {
        None            = 0x0000,
        IsGroup         = 0x0001,
        IsSelectable    = 0x0002,
        IsDraggable     = 0x0004,
        IsTarget        = 0x0008,
    };
    /*************************************************************************
    * ScriptEventType type flags
    *************************************************************************/
    /// <summary>
    /// Script event types.
    /// </summary>
    [Flags]
    public enum ScriptEventType
    {
        /// <summary>
        /// None and All are sentinels. All is -1, which sets every bit, so OR-ing All with any
        /// event still gives All.
        /// </summary>
        None                = 0,            // must be used alone

        All                 = -1,           // must be used alone

        /// <summary>
        /// Each event is one bit, from bit 0 (Selected) to bit 25 (Localize). That leaves bits 26
        /// to 30 before the sign bit, which All already covers.
        /// </summary>
        Selected            = (1<<0),                                       // select/deselect: used with args
        Scanned             = (1<<1),                                       // also used with scanner
        PageOpen            = (1<<2),
        PageClose           = (1<<3),

        DragStart           = (1<<4),       // these flags are for 3.x
        DragEnter           = (1<<5),
        DragLeave           = (1<<6),
        DragDrop            = (1<<7),
        DragCancel          = (1<<8),
        TargetStart         = (1<<9),
        TargetEnter         = (1<<10),
        TargetLeave         = (1<<11),
        TargetAdd           = (1<<12),
        TargetRemove        = (1<<13),
        TargetCancel        = (1<<14),

        RightSelected       = (1<<15),      // select: used with args
        Highlighted         = (1<<16),
        Design              = (1<<17),      // used with args

        // 4.2 additions
        ProjectClose        = (1<<18),      // used with args
            
        // 7.2 additions - must use from version 7.2+ scripting
        ActivityOpen        = (1<<19),
        /// <summary>
        /// The values must stay contiguous and unique because they are combined as a mask. Reusing
        /// a bit would make two events indistinguishable.
        /// </summary>
        ActivityClose       = (1<<20),
        WordListArrival     = (1<<21),
        Reconfigure         = (1<<22),
        Configure           = (1<<23),
        Scroll              = (1<<24),
        Localize            = (1<<25),

		// WARNING! See the comments for SysFuncNameFromType() in ScriptUtils.cs
		//  if you add new types here.
    };
    /*************************************************************************
    * Atom type defs
    *************************************************************************/
    /// <summary>
    /// A list of the valid enumerations use to specify graphic pieces to draw.
    /// </summary>
    public enum ShapeDrawType
    {
        /// <summary>
        /// Arc is pinned to 0. The rest follow in order up to Text = 9.
        /// </summary>
        Arc = 0,
        Atom,
        Bezier,
        Circle,
        Ellipse,
        Image,
        Line,
        Path,
        Rect,
        Text,
    }
    /*************************************************************************
    * delegate SliderValueCallback
    *************************************************************************/
    /// <summary>
    /// Used to specify a function that converts between slider pos and visible (integer) string.
    /// </summary>
    /// <param name="value">The value to convert to a string.</param>
    /// <returns>The string to display for the given slider value.</returns>
    public delegate string SliderValueCallback(int value);
    /*************************************************************************
    * SmartsymLayout enum
    *************************************************************************/
    /// <summary>
    /// User interface option.
    /// </summary>
    public enum SmartSymLayout
    {
        /// <summary>
        /// Implicit values 0 to 5. This layout list is separate from ButtonLayout in the themes,
        /// and the two do not share numbering.
        /// </summary>
        TopCenter,
        BottomCenter,
        SymbolOnly,
        LabelRightSymbolLeft,
        LabelLeftSymbolRight,
        LabelOnlyCenter
    }
    /*************************************************************************
    *  enum SpecialKey
    *************************************************************************/
    public enum SpecialKey
    {
        /// <summary>
        /// These values are the ASCII control codes for the keys, so they compare directly against
        /// a character cast to int.
        /// </summary>
        Enter = 13,
        Escape = 27,
        Tab = 9
    }
    /*************************************************************************
    * SymbolMode enum
    *************************************************************************/
    /// <summary>
    /// How to show symbol labels.
    /// </summary>
    /// <remarks>
    /// The final enum values have odd names for legacy Symbolate and Refresh menu compatibility; hence, the aliases
    /// having to do with Symbolate and NoSymbols.
    /// 
    /// Use Symbolate and NoSymbols explicitly in new code and translate for controls that only have old Symbolate/Refresh choice.
    /// </remarks>
    public enum SymbolMode
    {
        /// <summary>Never show symbol.</summary>
        Off = 0,    // these values strictly correspond to Symbolate Flags 
        /// <summary>Always show symbol.</summary>
        On = 1,
        /// <summary>Show symbol only if it fits with the text found in content.</summary>
        Defer,

        // These are the legacy menu command choices.  Use Symbolate or NoSymbols explicitly in new code if you
		// can and translate for controls that only have the old Symbolate/Refresh menu choice.
        [EnumValueFlagAttr(EnumValueFlags.Hidden)] Symbolate = 1,
        /// <summary>
        /// Symbolate and NoSymbols are aliases of On (1) and Off (0). Parsing or ToString of the
        /// numeric value may therefore yield either name, and switch statements cannot list both
        /// names of a pair.
        /// </summary>
        [EnumValueFlagAttr(EnumValueFlags.Hidden)] NoSymbols = 0,
    }
    /*********************************************************
    * SymbolateType enum
    *********************************************************/
    public enum SymbolateType
    {
        /// <summary>Use the user settings to determine when to symbolate.</summary>
        Default = 0,
        /// <summary>Always show symbol labels, checking user settings first.</summary>
        Always,
        /// <summary>Never show symbol labels</summary>
        Never,
    }
    /*********************************************************
    * SysButton enum
    *********************************************************/
    /// <summary>
    /// User interface standard operations.
    /// </summary>
    public enum SysButton
    {
        /// <summary>
        /// Dashboard is pinned to 0. None is last (33) rather than 0, so a default-initialized
        /// SysButton is Dashboard, not None.
        /// </summary>
        Dashboard = 0,
        Copy,
        Cut,
        Paste,
        Save,
        SaveAs,
        Undo,
        Redo,
        ScanSelect1,
        ScanSelect2,
        SelectAll,
        DeselectAll,
        SelectNext,
        SelectPrevious,
        VolumeDown,
        VolumeUp,
        ZoomIn,
        ZoomOut,
        Run,
        Preview,
        ProjectSetup,
        HorizontalCenter,
        VerticalCenter,
        AlignTop,
        AlignBottom,
        AlignLeft,
        AlignRight,
        AlignCenter,
        AlignToGrid,
        MousePauseSelect,
        EyeTrackingSelect,
        DeviceSwitch1,
        DeviceSwitch2,
        None,
    }
    /*********************************************************
    * textFontStyle enum
    *********************************************************/
    public enum TextFontStyle
    {
        /// <summary>
        /// These are sequential values, not bit flags. A set of styles cannot be expressed by
        /// OR-ing them.
        /// </summary>
        Bold,
        Italic,
        Underline,
        Strikeout,
        Regular
    }
    public enum TextFormatChange
    {
        /// <summary>
        /// The values are distinct bits but the enum lacks [Flags], so a combined value prints as a
        /// number rather than a list of names.
        /// </summary>
        ChangeSize         = 0x0001,
        SetSize            = 0x0002,
        SetFace            = 0x0004,
        AddStyle           = 0x0008,
        RemoveStyle        = 0x0010,
        SetColor           = 0x0020,
        SetBackgroundColor = 0x0040,
    }
    public enum TextMarkupTagType
    {
        /// <summary>
        /// AnyTag (-2) and BadTag (-1) sit below zero so that the real tag kinds can start at
        /// Paragraph = 0.
        /// </summary>
        AnyTag = -2, // only for searching
        BadTag = -1,
        Paragraph = 0,
        Face,
        PointSize,
        Bold,
        Italic,
        Strike,
        Underline,
        Color,
        BkgColor,
        Sound,
        Slot,
        Button,
        Tab,
        VerticalJust,
        SlotButton,
        Code,
        Silence,
        Voice,
        Volume,
        Speed,
        Pitch,
        Emph,
        Spell,
        Context,
        EndVoice,
        EndVolume,
        EndSpeed,
        EndPitch,
        EndContext,
        SpeechStyle,
        SpeechEffect,
        KeyboardKey,
        PageBreak,
        Image,
        ImageRef,
        Atom,
        // Speech prompt items the sound manager handles; no markup abbreviation stands for them,
        // so the parser never produces them.
        SoundText,
        Utf16Text,
        Style,
        SpeechPitchDelta,
        SpeechRateDelta,
        SpeechFilestr,
        SpeechText,
        SpeechSource,
        SpeechMarkType,
    }
    /*********************************************************
    * TextPositionVisibility enum
    *********************************************************/
    public enum TextPositionVisibility
    {
        /// <summary>
        /// These are ordered relative to the display window: BeforeDisplay (0) and AfterDisplay (2)
        /// fall on either side of Visible (1).
        /// </summary>
        BeforeDisplay,
        Visible,
        AfterDisplay
    }
    /*********************************************************
    * TextProperties struct
    *********************************************************/
    public struct TextProperties
    {
        /// <summary>
        /// As a struct with public fields, this is copied on assignment. Changing a copy leaves the
        /// original unchanged, and default(TextProperties) has a null font name and a zero font
        /// size.
        /// </summary>
        public bool _bold;
        public bool _italic;
        public bool _underline;
        public bool _strikeout;
        public bool _speechStyle;
        public bool _symbolate;
        public bool _slot;
        public float _fontSize;
        public string _fontName;
        public PelteMex.Core.HorizontalJust _hJust;
        public PelteMex.Core.VerticalJust _vJust;
        public bool _hasBullet;
        public char _bulletChar;
        public Color _textColor;
        public Color _textBackgroundColor;
    };
}
