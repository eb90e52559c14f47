/*
 * Wraps text and a required locale as a speakable item. On first access it builds SSML and caches
 * it: a speak element in the W3C synthesis namespace with version and xml:lang attributes. The key
 * defaults to the current time in ticks, and any marker maps to the whole text.
 */
using System;
using System.Xml.Linq;

namespace Briteza.Tts;


public class SpeakableText : ISpeakable
{
	public SpeakableText(string text, string locale, long? key = null)
	{
		if (String.IsNullOrEmpty(locale))
			throw new ArgumentNullException("locale");

		Text = text;
		_locale = locale;
		_key = key ?? DateTime.Now.Ticks;
	}

	#region ISpeakable
	public string Ssml => _ssml ?? (_ssml = CreateSsml());
	public string Text { get; }
	public long Key => _key;
	public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
	{
		return new Tuple<int, int>(0, Text.Length);
	}
	#endregion

	private string CreateSsml()
	{
		var speakElement = new XElement(XNamespace.Get("http://www.w3.org/2001/10/synthesis") + "speak", Text);
		speakElement.Add(new XAttribute("version", "1.0"));
		speakElement.Add(new XAttribute(XNamespace.Xml + "lang", _locale));
		return speakElement.ToString();
	}

	private readonly string _locale;
	private string _ssml;
	private long _key;
}
