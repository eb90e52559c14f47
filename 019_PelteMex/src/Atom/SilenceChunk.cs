using PelteMex.Core;
using Common.Base.DataTypes;

namespace PelteMex.Atom
{
	public class SilenceChunk : ContentChunk
	{
		int _msecs;
		/// <summary>
		/// The value is only shown as a label. Changing the duration rebuilds it, for example 1500
		/// ms gives "[Pause(1.5s)]".
		/// </summary>
		string _text; // not used but not disposed

		public int Milliseconds
		{
			get { return _msecs; }
			set
			{
                _msecs = value;
                string msec = string.Format("{0:0.0}s)]", (value / 1000d));
                // Not currently supporting user changing the value so make _text shorthand
                _text = "[Pause(" + msec; // "Wait" command, "Pause" in the UI
			}
		}

		/// <summary>
		/// Called to produce the text codes to save this chunk in a file
		/// </summary>
		/// <param name="msecs">milliseconds</param>
		/// <returns>string markup for document</returns>
		public static string EncodeMarkup(int msecs)
		{
			// Saved form is the duration in whole milliseconds, for example "{:silence=1500}".
			return ("{:silence=" + msecs + "}");
		}

		public SilenceChunk(TextLine line, TextFormatting format, SpeechStyle style, int msecs)
			: base(line, format, style)
		{
			Milliseconds = msecs;
		}

		public override ContentChunk DeepCopyOf()
		{
			return new SilenceChunk(_parentTextLine, new TextFormatting(_format),
									SpeechStyle.Copy(_speechStyle), _msecs);
		}

		public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
		{
			string text = "";
			if (includeFormatting)
			{
				text += _format.GetMarkup(prevFormat);
			}
			return text + EncodeMarkup(_msecs);
		}

		public override string GetText(int pos1, int pos2)
		{
			// Silence is a stand alone marker that has no text associated with it.
			return "";
		}

		/// <summary>
		/// Speech output gets the same code as saved markup, so the speech side can see the pause.
		/// Plain text leaves it out.
		/// </summary>
		public override string GetSpeakingText(int pos1, int pos2 )
		{
			return EncodeMarkup(_msecs);
		}
	}
}
