/*
 * Cursor movement commands by character, word, sentence, paragraph, document, selection end and
 * page.
 */
namespace PelteMex.Atom;

public enum CursorMove
{
	Left,
	Right,
	Up,
	Down,
	Home,
	End,
	WordForward,
	WordBack,
	SentenceForward,
	SentenceBack,
	ParagraphForward,
	ParagraphBack,
	DocumentBegin,
	DocumentEnd,
	ParagraphBegin,
	ParagraphEnd,
	SelectionStart,
	SelectionEnd,

    PageUp,
    PageDown,
}
