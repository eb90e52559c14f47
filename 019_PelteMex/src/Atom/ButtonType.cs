/*
 * Button kinds: standard, symbolate, group and three predictor types.
 */
namespace PelteMex.Atom
{
	public enum ButtonType
	{
		Standard,
		Symbolate,
		WordPredictor,
		Group,
		PhrasePredictor,
		CharPredictor,

	}
}
