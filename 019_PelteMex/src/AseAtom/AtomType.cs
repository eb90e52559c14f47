/*
 * Enumerates script atom kinds, with Unknown fixed at 0 so that a default value names no known
 * type. Also lists heritage sources and the four button styles, from standard to freeform hotspot.
 */
namespace PelteMex.AseAtom
{
    using PelteMex.Core;

    public enum AseAtomType
    {
        Unknown = 0,
        Button,
        GroupBox,
        Label,
        Line,
        MessageWindow,
        Page,
        Popup,
        Symbol,
        TabControl,    
        Video,
        VocabularyListBox,
        MultipleChoiceQuestion,
        Checkbox
    };

    public enum HeritageSourceEnum
    {
        Default,
        First,
        Child,
        Student
    }

    public enum ButtonStyle
    {
        Standard,
        Hotspot,
        Freeform,
        FreeformHotspot
    }
}
