/*
 * Wraps a GroupBox atom for scripts. A new group box gets its rectangle and name, is put on the
 * current page and is returned wrapped.
 */
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;

namespace PelteMex.AseAtom;

[ActionAttr(null, "this_DescriptionKey", ActionCategory.GroupBox)]
class AtomGroupBoxRef : AtomRef
{
    public GroupBox _groupBoxAtom;

    public AtomGroupBoxRef(GroupBox groupBox) : base(groupBox)
    {
        _groupBoxAtom = groupBox;
    }
    
    /// <summary>
    /// Returns null when the atom is not a GroupBox.
    /// </summary>
    public static new AtomGroupBoxRef CreateFromAtom(Atom.Atom atom)
    {
        if (atom is not GroupBox gb)
            return null;

        return new AtomGroupBoxRef(gb);
    }

    [ActionAttr(ActionFlags.LH, "NewGroupBoxDescription")]
    public static AtomGroupBoxRef NewGroupBox(AtomContext context, string name, AseRectangle rect)
    {
        var gb = new GroupBox(context.MainWindow);
        // The rectangle is set after construction, as the bounding box.
        gb.BoundingBox = rect;
        gb.Name = name;

        AddAtomToCurrentPage(context, gb);
        return new AtomGroupBoxRef(gb);
    }
    

}
