/*
 * Four ways a bundled font lookup can resolve, with explicit values 0 to 3.
 */
namespace PelteMex.Rubicon.Rubicon;

internal enum BundledFontMatch
{
    FileName = 0,
    FamilyName = 1,
    Fallback = 2,
    None = 3,
}
