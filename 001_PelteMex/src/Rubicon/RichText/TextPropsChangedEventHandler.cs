namespace PelteMex.Rubicon.RichText
{
	/// <summary>
	/// This is an event handler that is called when the text properties change.
	/// </summary>
	/// <param name="properties">The new TextProperties.</param>
	public delegate void TextPropsChangedEventHandler(TextProps properties);
}
