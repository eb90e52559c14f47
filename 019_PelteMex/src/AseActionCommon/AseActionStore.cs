/*
 * Defines the terms used to list script actions: flag bits for each action, a 64-bit category
 * mask, the display groups those categories belong to, and parameter kinds. Each category member
 * carries a key string and its group through CategoryAttr. An IActionStore reports its actions by
 * calling an ActionEnumDelegate once per action, passing name, description, prototype, uid,
 * categories, flags and a tag. isPowerUser is supplied by the caller of EnumActions.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.AseActionCommon
{
    using AseCore.Engine;
	using PelteMex.AseCore.Ast;

    /// <summary>
    /// Each base member is a distinct power of two from 1 to 1024, so several combine with bitwise
    /// OR, and one is tested with a mask, e.g. (flags &amp; ActionFlags.Macro) != 0.
    /// </summary>
    [Flags]
    public enum ActionFlags
    {
        Builtin = 1,
        Function = 2,
        Macro = 4,
        LH = 8,
        RH = 16,
        Default = 32,	//default action for each Ate type
		Hidden = 64,	//found in list, but don't show (reference a Ose)
        PowerUser = 128,
        Rubicon = 256,
		RubiconParam = 512,
        Internal = 1024,

        // Names the action lists use: every stored function is a builtin, run actions stand on
        // the left hand and values on the right hand, and the listed actions are this product's.
        Action = Builtin,
        RunAction = LH,
        Value = RH,
        /// <summary>
        /// The aliases add no new bits. Visible, IsRubiconAction and Rubicon are all 256, so
        /// setting one sets the others, and Enum.ToString may print any of their names.
        /// </summary>
        Visible = Rubicon,
        IsRubiconAction = Rubicon,
        IsRubiconSetting = RubiconParam,
        NonVisible = Hidden
    }

    /// <summary>
    /// The enum is backed by long so bits 31 to 33 fit. Each category owns one bit, and a value may
    /// hold several, e.g. Color | Font is 4 + 32 = 36.
    /// </summary>
    [Flags]
    public enum ActionCategory : long
    {
        /// <summary>
        /// Zero means no category, and (x &amp; None) is always 0, so None cannot be tested with a
        /// mask.
        /// </summary>
        None = 0,
        [CategoryAttr("AtomButtonRef_CategoryKey", CategoryGroup.ScreenObject)]
        Buttons = (1 << 0),
        [CategoryAttr("AtomCheckboxRef_CategoryKey", CategoryGroup.ScreenObject)]
        CheckRadio = (1 << 1),
        [CategoryAttr("Color_CategoryKey", CategoryGroup.Appearance)]
        Color = (1 << 2),
        [CategoryAttr("DateTimeClassCategory", CategoryGroup.Programming)]
        DateTime = (1 << 3),
        [CategoryAttr("Dict_CategoryKey", CategoryGroup.Programming)]
        Dictionary = (1 << 4),
        [CategoryAttr("Font_CategoryKey", CategoryGroup.Appearance)]
        Font = (1 << 5),
        [CategoryAttr("AtomLabelRef_CategoryKey", CategoryGroup.ScreenObject)]
        Label = (1 << 6),
        [CategoryAttr("AtomLineRef_CategoryKey", CategoryGroup.ScreenObject)]
        Line = (1 << 7),
        [CategoryAttr("AtomMessageWindowRef_CategoryKey", CategoryGroup.ScreenObject)]
        MessageWindow = (1 << 8),
        [CategoryAttr("MCQ_CategoryKey", CategoryGroup.ScreenObject)]
        MultipleChoice = (1 << 9),
        [CategoryAttr("AtomPageRef_CategoryKey", CategoryGroup.ScreenObject)]
        PagePopup = (1 << 10),
        [CategoryAttr("Programming_CategoryKey", CategoryGroup.Programming)]
        Programming = (1 << 11),
        [CategoryAttr("AseType_CategoryKey", CategoryGroup.ScreenObject)]
        ScreenObjects = (1 << 12),
        [CategoryAttr("SizePositionClassCategory", CategoryGroup.Appearance)]
        SizePosition = (1 << 13),
        [CategoryAttr("AudioVideoActions_CategoryKey", CategoryGroup.AudioVideoSpeech)]
        Sound = (1 << 14),
        [CategoryAttr("SpeakTextCategory_DescriptionKey", CategoryGroup.AudioVideoSpeech)]
        Speech = (1 << 15),
        [CategoryAttr("SpeechStyle_CategoryKey", CategoryGroup.Programming)]
        SpeechStyle = (1 << 16),
        [CategoryAttr("AtomSymbolRef_CategoryKey", CategoryGroup.ScreenObject)]
        Symbol = (1 << 17),
        [CategoryAttr("AtomSystem_CategoryKey", CategoryGroup.Programming)]
        System = (1 << 18),
        [CategoryAttr("AtomSystemKeyboard_CategoryKey", CategoryGroup.ScreenObject)]
        SystemKeyboard = (1 << 19),
        [CategoryAttr("AtomTabControlRef_CategoryKey", CategoryGroup.ScreenObject)]
        TabControl = (1 << 20),
        [CategoryAttr("Variable_CategoryKey", CategoryGroup.Programming)]
        Variable = (1 << 21),
        [CategoryAttr("AtomVideoRef_CategoryKey", CategoryGroup.AudioVideoSpeech)]
        VideoControl = (1 << 22),
        [CategoryAttr("VocabularyCategory", CategoryGroup.Programming)]
        Vocabulary = (1 << 23),
        [CategoryAttr("StringClassCategory", CategoryGroup.Programming)]
        String = (1 << 24),
        [CategoryAttr("ComputerAccessActions_CategoryKey", CategoryGroup.Programming)]
        ComputerAccess = (1 << 25),
        [CategoryAttr("AtomVocabularyListRef_CategoryKey", CategoryGroup.Programming)]
        VocabularyList = (1 << 26),
        [CategoryAttr("MathClassCategory", CategoryGroup.Programming)]
        Math = (1 << 27),
        [CategoryAttr("Crawler_CategoryKey", CategoryGroup.Programming)]
        Crawler = (1 << 28),
        [CategoryAttr("Database_CategoryKey", CategoryGroup.Programming)]
        Database = (1 << 29),
        [CategoryAttr("Xml_CategoryKey", CategoryGroup.Programming)]
        Xml = (1 << 30),
        /// <summary>
        /// From bit 31 on, the shift uses a long literal. On an int, 1 &lt;&lt; 31 is int.MinValue,
        /// and widened to long that sets every high bit (0xFFFFFFFF80000000) instead of only bit
        /// 31.
        /// </summary>
        [CategoryAttr("AtomSearchBoxRef_CategoryKey", CategoryGroup.ScreenObject)]
        SearchBox = (1L << 31),
        [CategoryAttr("AtomGroupBoxRef_CategoryKey", CategoryGroup.ScreenObject)]
        GroupBox = (1L << 32),	// requires its own declaration, can't just write this as (1 << 32)
        IsConst = (1L << 33),	// marks constants; not a category of its own, so no CategoryAttr
    }

    /// <summary>
    /// These are the groups that CategoryAttr places each category under. Several categories share
    /// one group: Color, Font and SizePosition all fall under Appearance.
    /// </summary>
    public enum CategoryGroup
    {
        [CategoryGroupAttr("Group_ScreenObjs")]
        ScreenObject,
        [CategoryGroupAttr("Group_Appearance")]
        Appearance,
        [CategoryGroupAttr("Group_Programming")]
        Programming,
        [CategoryGroupAttr("Group_AudVidSpeech")]
        AudioVideoSpeech
    }

    public enum EnumValueFlags
    {
        None = 0,
        Hidden = 1
    }

    /// <summary>
    /// Numbered from 0 in declaration order, from Expression 0 to Recording 29. Inserting a member
    /// shifts every later number.
    /// </summary>
    public enum ActionParamType
    {
		Expression, Variable, Enum, Verbose, This, Bool, PlainText, ScreenObject, Page, Popup, Symbol, VideoFile, AudioFile, TextFile, ImageFile,
        MacroName, Slot, Tag, Tags, Key, Morph, NumSlider, RichText, RemoteName, Color, Activity, FilePicker, ExeFilePicker, FileSaver, Recording
    };

    public enum ActionNumberSliderType
    {
        None,
        Pause
    }

    public interface IActionMacro
    {
        string Name { get; }
        string Description { get; }
    }

    /// <summary>
    /// categories and flags may each carry several bits at once. tag is typed object, so a receiver
    /// must cast it to use it.
    /// </summary>
    public delegate void ActionEnumDelegate(string name, string description, string prototype, string uid, ActionCategory categories, ActionFlags flags, object tag);

    public interface IActionStore
    {
        /// <summary>
        /// Reports actions through callback, not as a returned list.
        /// </summary>
        void EnumActions(ActionEnumDelegate callback, bool isPowerUser);
    }
}
