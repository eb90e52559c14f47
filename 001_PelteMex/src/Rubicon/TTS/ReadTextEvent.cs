/*
 * Immutable record of one text-reading event: a trigger, an optional bookmark name and a text
 * span. The shared Start and End instances have a null bookmark and -1 for offset and length,
 * which marks that they carry no span.
 */
namespace PelteMex.Rubicon.TTS;

public class ReadTextEvent
{
    public static ReadTextEvent Start { get; } = new ReadTextEvent(ReadTextTrigger.Start, null, -1, -1);
    public static ReadTextEvent End { get; } = new ReadTextEvent(ReadTextTrigger.End, null, -1, -1);

    public ReadTextEvent(ReadTextTrigger trigger, string bookmarkName, int textOffset, int textLength)
    {
        Trigger = trigger;
        BookmarkName = bookmarkName;
        TextOffset = textOffset;
        TextLength = textLength;
    }

    public ReadTextTrigger Trigger { get; }
    public string BookmarkName { get; }
    public int TextOffset { get; }
    public int TextLength { get; }
}
