namespace Briteza.Tts;

/// <summary>
/// Binds a SpeechDelegate to the text and tag of one Speak call, so an engine raises events with
/// the event alone.
/// </summary>
public class SpeechCallback
{
	private readonly ISpeakable _speakable;
	private readonly SpeechDelegate _speechDelegate;
	private readonly object _tag;

	public SpeechCallback(ISpeakable speakable, SpeechDelegate speechDelegate, object tag)
	{
		_speakable = speakable;
		_speechDelegate = speechDelegate;
		_tag = tag;
	}

	public void Invoke(ReadTextEvent readTextEvent)
	{
		_speechDelegate?.Invoke(_speakable, readTextEvent, _tag);
	}
}
