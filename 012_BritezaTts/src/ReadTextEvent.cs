/*
 * Describes a point reached while reading text: a word with offset and length, an interruption at
 * an offset, or the shared Start and End markers. A value that does not apply to a trigger is -1.
 * The private constructor limits creation to these factories and to Factory, which copies an
 * existing event.
 */
namespace Briteza.Tts;

public class ReadTextEvent
{
	private ReadTextEvent()
	{
	}

	public ReadTextTrigger Trigger { get; set; }
	public int TextOffset { get; set; }
	public int TextLength { get; set; }

	public static ReadTextEvent Factory(ReadTextEvent src)
	{
		return new ReadTextEvent
		{
			Trigger = src.Trigger,
			TextOffset = src.TextOffset,
			TextLength = src.TextLength
		};
	}

	public static ReadTextEvent WordEvent(int textOffset, int textLength)
	{
		return new ReadTextEvent
		{
			Trigger = ReadTextTrigger.Word,
			TextOffset = textOffset,
			TextLength = textLength
		};
	}

	public static ReadTextEvent InterruptedEvent(int textOffset)
	{
		return new ReadTextEvent
		{
			Trigger = ReadTextTrigger.Interrupted,
			TextOffset = textOffset,
			TextLength = -1
		};
	}

	public static ReadTextEvent Start { get; } = new ReadTextEvent
	{
		Trigger = ReadTextTrigger.Start,
		TextOffset = -1,
		TextLength = -1
	};

	public static ReadTextEvent End { get; } = new ReadTextEvent
	{
		Trigger = ReadTextTrigger.End,
		TextOffset = -1,
		TextLength = -1
	};
}
