/*
 * Interaction modes: print, interactive, or undetermined.
 */
namespace PelteMex.Rubicon.Activities;

public enum InteractionType
{
	Print,
	Interactive,
	UnDetermined
}
