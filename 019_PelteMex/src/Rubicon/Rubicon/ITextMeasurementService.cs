namespace PelteMex.Rubicon.Rubicon
{
	/// <summary>
	/// Interface for measuring text in a font.
	/// </summary>
	public interface ITextMeasurementService
	{
		/// <summary>
		/// Takes the font description, text, and max sizes and calculates
		/// the rect in pixels needed to service the size request.
		/// </summary>
		TextMeasurement MeasureText(TextMeasureRequest measureRequest);
		/// <summary>
		/// Returns the character index at which the text stops fitting. SplitAtExact is the exact
		/// variant.
		/// </summary>
		int SplitAt(TextSplitRequest splitRequest);
		int SplitAtExact(TextSplitRequest splitRequest);
	}
}
