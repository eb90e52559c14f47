/*
 * Chooses which answers are collected: all (0), the selected ones, or the correct ones.
 */
namespace PelteMex.AseAtom
{
    public enum AnswerCollectionType { All = 0, Selected, Correct };
}
