/*
 * The first four ButtonType names in the same order, without the phrase and character predictors.
 */
namespace PelteMex.Atom
{
	public enum ButtonTypeForPicker
	{
		Standard,
		Symbolate,
		WordPredictor,
		Group,

	}
}
