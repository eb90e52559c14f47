namespace Briteza.Tts;

public enum ReadTextTrigger
{
	Start,
	Word,
	Progress,
	Interrupted,
	End,
	// A word boundary: the name 003 maps, for the Word events the engines raise.
	Boundary = Word,
}
