/*
 * Renders a container atom in three phases. First the base renderer emits the atom's own render
 * data. Then its drawable children are drawn inside the container's client space. Last, an
 * optional post-draw pass runs. Each phase saves the context state with GetState and restores it
 * with SetState, so clipping set for children or for post-draw does not carry over to later
 * drawing. Subclasses hook in by overriding SetChildClipping, QueryDoPostDraw, SetPostDrawClipping
 * and OnPostDrawChildren.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public abstract class AtomOpenRenderer<TAtom> : AtomRendererBase<TAtom> where TAtom : AtomOpen
    {
        private readonly TAtom _atom;

        protected AtomOpenRenderer(TAtom atom)
            : base(atom)
        {
            _atom = atom;
        }

        protected virtual bool SetChildClipping(AtomDC dc)
        {
            return dc.SetClientSpace(_atom.LocalClientMatrix, _atom.ClientRect.Size);
        }

        protected virtual void PostDrawChildren(AtomDC dc)
        {
            // The clipped pass runs when QueryDoPostDraw asks for it, or when the atom is not
            // visible outside Design mode; OnPostDrawChildren itself is called only in the first
            // case.
            bool isDesign = !_atom.Visible && _atom.Mode != ApplicationMode.Design;
            bool somethingToDo = QueryDoPostDraw();
            if (!somethingToDo && !isDesign)
            {
                return;
            }

            var prevState = dc.GetState();
            SetPostDrawClipping(dc);
            if (somethingToDo)
            {
                OnPostDrawChildren(dc);
            }
            dc.SetState(prevState);
        }

        protected virtual bool QueryDoPostDraw()
        {
            return false;
        }

        protected virtual void SetPostDrawClipping(AtomDC dc)
        {
            SetClipping(dc);
        }

        protected virtual void OnPostDrawChildren(AtomDC dc)
        {
        }

        public override Atom.Atom.DrawResult Draw(AtomDC dc)
        {
            // The child list is taken before base.Draw, which updates the transform and emits this
            // atom's own data.
            var children = _atom.ChildrenForDrawing.ToList();

            var drawResult = base.Draw(dc);
            // Only NotNeeded stops here; a NotDrawn result from the base still lets the children
            // draw.
            if (drawResult == Atom.Atom.DrawResult.NotNeeded)
            {
                return drawResult;
            }

            // A RichText layout goes on to the child pass even when it has no children.
            if (children.Count == 0
                && _atom.LayoutType != AtomLayoutType.RichText)
            {
                return drawResult;
            }

            var prevState = dc.GetState();

            SetChildClipping(dc);

            // Any child reporting Drawn upgrades this atom's result to Drawn.
            if (DrawChildren(children, dc) == Atom.Atom.DrawResult.Drawn)
            {
                drawResult = Atom.Atom.DrawResult.Drawn;
            }
            dc.SetState(prevState);

            PostDrawChildren(dc);

            return drawResult;
        }

        /// <summary>
        /// Draws every child in list order and returns Drawn if at least one child drew; otherwise
        /// it returns NotNeeded, even when all children returned NotDrawn.
        /// </summary>
        protected virtual Atom.Atom.DrawResult DrawChildren(List<Atom.Atom> children, AtomDC dc)
        {
            var childrenDrawnResult = Atom.Atom.DrawResult.NotNeeded;
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].Draw(dc) == Atom.Atom.DrawResult.Drawn)
                {
                    childrenDrawnResult = Atom.Atom.DrawResult.Drawn;
                }
            }
            return childrenDrawnResult;
        }
    }
}
