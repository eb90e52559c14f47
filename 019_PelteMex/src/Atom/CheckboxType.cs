/*
 * Choice control style: CheckBox, which is the default, or RadioButton.
 */
namespace PelteMex.Atom
{
	public enum CheckboxType
	{
		CheckBox,
		RadioButton
	}
}
