/*
 * Compares FontDescr values on point size, style and name; a null on either side, even when both
 * are null, makes the pair unequal.
 */
using System.Collections.Generic;

namespace PelteMex.Atom;

public class FontDescrEqualityComparer : IEqualityComparer<FontDescr>
{
    public bool Equals(FontDescr x, FontDescr y)
    {
        if (x is null || y is null)
            return false;

        if (x.PtSize != y.PtSize)
            return false;
        if(x.Style != y.Style)
            return false;
        if(x.Name != y.Name)
            return false;

        return true;
    }

    public int GetHashCode(FontDescr obj)
    {
        return base.GetHashCode();
    }
}
