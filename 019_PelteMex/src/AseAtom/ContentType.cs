/*
 * Scopes text content: all of it, the selection, or a word, sentence or paragraph.
 */
namespace PelteMex.AseAtom
{
    using PelteMex.Atom;
    using PelteMex.AtlasCore.NetStandard.Platform;

    public enum ContentType { All, Selection, Word, Sentence, Paragraph };
}
