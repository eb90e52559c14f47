using System;

namespace Briteza.Tts;

public interface ISpeakable
{
	string Ssml { get; }
	string Text { get; }
	long Key { get; }
	/// <summary>
	/// Offset and length in Text of the span that an SSML marker names.
	/// </summary>
	Tuple<int, int> GetRangeInTextForSsmlMarker(string marker);
}
