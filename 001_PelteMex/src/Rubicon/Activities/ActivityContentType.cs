/*
 * Content type choices: onscreen, print, or not yet set.
 */
namespace PelteMex.Rubicon.Activities;

public enum ActivityContentType
{
	Onscreen,
	Print,
	NotSet
}
