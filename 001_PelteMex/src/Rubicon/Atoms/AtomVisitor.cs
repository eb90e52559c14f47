/*
 * Offers two walks over the ChildrenForDrawing tree. VisitAtoms recurses and calls the visitor on
 * each parent before its children. CollectAtomIds uses an explicit stack, so a deep tree does not
 * deepen the call stack.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Atoms;

class AtomVisitor
{
    public static void VisitAtoms(Atom.Atom atom, Action<Atom.Atom> visitor)
    {
        visitor(atom);

        if (atom is AtomOpen open)
        {
            foreach (Atom.Atom child in open.ChildrenForDrawing)
            {
                VisitAtoms(child, visitor);
            }
        }
    }

    public static void CollectAtomIds(Atom.Atom root, HashSet<string> ids)
    {
        Stack<Atom.Atom> stack = new();
        stack.Push(root);

        while (stack.Count > 0)
        {
            Atom.Atom current = stack.Pop();
            ids.Add(current.UniqueId);

            if (current is AtomOpen open)
            {
                foreach (Atom.Atom child in open.ChildrenForDrawing)
                {
                    // Children come off the stack in reverse order, which does not matter because
                    // ids go into a set where duplicates collapse.
                    stack.Push(child);
                }
            }
        }
    }
}
