/*
 * Text data formats: plain, Unicode, RTF, HTML and comma-separated values.
 */
namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    public enum TextDataFormat
    {
        Text,
        UnicodeText,
        Rtf,
        Html,
        CommaSeparatedValue
    }
}
