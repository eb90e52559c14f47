/*
 * Reasons an object name is refused: blank, invalid or duplicate.
 */
namespace PelteMex.Rubicon.Design;

public enum ObjectNameErrorType
{
	Blank,
	Invalid,
	Duplicate
}
