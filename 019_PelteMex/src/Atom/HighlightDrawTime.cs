/*
 * Highlight drawing stages: before content, after content, or All.
 */
namespace PelteMex.Atom;

public enum HighlightDrawTime
{
	BeforeContent,
	AfterContent,
	All
}
