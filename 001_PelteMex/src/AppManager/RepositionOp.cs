/*
 * Applies one layout change, chosen by the RepositionType given at construction, to the owner's
 * current selection. Execute picks one helper by that type. Each helper returns true or false, and
 * on true the owner's selections are marked dirty and then refreshed. Swap, alphabetize and
 * shuffle either move child lists between containers (contents) or exchange bounding box, grid
 * location, z-order and parent (positions). Capability masks decide which atoms take part. Center,
 * fill and gridify group the selection into bins with UiOp.BinSelections and work per bin against
 * the bin's extents and client rectangle. The static Can* methods repeat the entry checks so
 * callers can test a selection ahead of time.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.CoordinateConversion;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.AppManager
{
    public class RepositionOp : Op
    {
        /// <summary>
        /// Fixed for the life of the op; it selects the Execute branch and, for Width, Height and
        /// Size, which dimension is changed.
        /// </summary>
        protected RepositionType _type;

        /// <summary>
        /// Reposition Object Item
        /// </summary>
        public RepositionOp(DesignMode owner, RepositionType type) : base(owner)
        {
            _type = type;
        }

        /// <summary>
        /// Reposition type name
        /// </summary>
        public override string Name
        {
            get
            {
                return "Reposition " + _type.ToString();
            }
        }

        /// <summary>
        /// Reposition action
        /// </summary>
        public override OpResult Execute()
        {
            // An empty selection returns Error before any helper runs, so every helper may index
            // SelectionList[0] safely.
            if (_owner == null) return OpResult.Error;
            int count = _owner.SelectionList.Count;
            bool success = false;
            if (count <= 0) return OpResult.Error;

            // Width, Height and Size have no branch of their own and reach the last two branches.
            // One selected atom is fitted to its parent, and several are matched to the first. Any
            // other unlisted type also ends there, and those helpers return false for it.
            if (_type == RepositionType.HCenter || _type == RepositionType.VCenter || _type == RepositionType.Center)
                success = RepositionCenter();
            else if (_type == RepositionType.SwapContents)
                success = RepositionSwap(true);
            else if (_type == RepositionType.SwapPositions)
                success = RepositionSwap(false);
            else if (_type == RepositionType.AlphabetizeContents)
                success = RepositionAlphabetize(true);
            else if (_type == RepositionType.AlphabetizePositions)
                success = RepositionAlphabetize(false);
            else if (_type == RepositionType.ShuffleContents)
                success = RepositionShuffle(true);
            else if (_type == RepositionType.ShufflePositions)
                success = RepositionShuffle(false);
            else if (_type == RepositionType.BringToFront)
                success = BringToFront();
            else if (_type == RepositionType.SendToBack)
                success = SendToBack();
            else if (_type == RepositionType.BringForward)
                success = BringForward();
            else if (_type == RepositionType.SendBackward)
                success = SendBackward();
            else if (_type == RepositionType.FillInParent)
                success = RepositionFill();
            else if (_type == RepositionType.Gridify)
                success = RepositionGridify(_owner.DesignMngr.SprayToolSpacingX, _owner.DesignMngr.SprayToolSpacingY, false);
            else if (_type == RepositionType.GridifyInParent)
                success = RepositionGridify(_owner.DesignMngr.SprayToolSpacingX, _owner.DesignMngr.SprayToolSpacingY, true);
            else if (count == 1)
                success = RepositionSingle();
            else
                success = RepositionMultiple();
            // Dirtying comes before SelectionsUpdate so that the update works from the new
            // geometry; a failed helper leaves the selection untouched.
            if (success)
            {
                _owner.MakeSelectionsDirty();
                _owner.SelectionsUpdate();
            }
            if (!success) return OpResult.Error;
            return OpResult.Success;
        }

        /// <summary>
        /// This operation can never create undo.
        /// </summary>
        protected bool BringToFront()
        {
            // Each atom is raised in selection order, so among several selected atoms the last one
            // processed ends up frontmost.
            for (int i = 0; i < _owner.SelectionList.Count; i++)
            {
                _owner.SelectionList[i].Atom.BringToFront();
            }
            return (true);
        }

        /// <summary>
        /// This operation can never create undo.
        /// </summary>
        protected bool SendToBack()
        {
            for (int i = 0; i < _owner.SelectionList.Count; i++)
            {
                _owner.SelectionList[i].Atom.SendToBack();
            }
            return (true);
        }

        /// <summary>
        /// This operation can never create undo.
        /// </summary>
        protected bool BringForward()
        {
            // Moves each selected atom one z-step up, in selection order.
            for (int i = 0; i < _owner.SelectionList.Count; i++)
            {
                _owner.SelectionList[i].Atom.BringUp();
            }
            return (true);
        }

        /// <summary>
        /// This operation can never create undo.
        /// </summary>
        protected bool SendBackward()
        {
            for (int i = 0; i < _owner.SelectionList.Count; i++)
            {
                _owner.SelectionList[i].Atom.SendDown();
            }
            return (true);
        }

        /// <summary>
        /// Reposition a single item
        /// </summary>
        protected bool RepositionSingle()
        {
            // Only the first selection is used; Execute sends a single selection here only when
            // the count is one.
            Atom.Atom atom = _owner.SelectionList[0].Atom;

            // With no parent there is no client rectangle to fit against, so the op fails.
            if (atom.Parent == null)
                return (false);

            Rectangle box = atom.BoundingBox;            
            Rectangle clientRect = atom.Parent.ClientRect;
            
            // Width keeps Y and Height and stretches from X 0 across the parent's client width.
            // For example, a box (40,10,50,20) in a 300-wide parent becomes (0,10,300,20). Height
            // does the same vertically, and Size does both.
            if (_type == RepositionType.Width)
            {
                box.X = 0;
                box.Width = clientRect.Width;
            }
            else if (_type == RepositionType.Height)
            {
                box.Y = 0;
                box.Height = clientRect.Height;
            }
            else if (_type == RepositionType.Size)
            {
                box.X = box.Y = 0;
                box.Width = clientRect.Width;
                box.Height = clientRect.Height;
            }
            else
                return (false);

            // AfterResize runs after the new box is assigned, so it sees the final size.
            atom.BoundingBox = box;
            atom.AfterResize();

            return (true);
        }

        /// <summary>
        /// Reposition multiple items
        /// </summary>
        protected bool RepositionMultiple()
        {
            // The first selected atom is the reference, and its width, height or both are copied
            // onto every other selected atom.
            int referenceWidth = 0;
            int referenceHeight = 0;

            if (_owner.SelectionList.Count < 2) 
                return (false);

            Atom.Atom atom = _owner.SelectionList[0].Atom;
            Rectangle atomBox = atom.BoundingBox;

            if (_type == RepositionType.Width)
            {
                referenceWidth = atomBox.Width;
            }
            else if (_type == RepositionType.Height)
            {
                referenceHeight = atomBox.Height;
            }
            else if (_type == RepositionType.Size)
            {
                referenceWidth = atomBox.Width;
                referenceHeight = atomBox.Height;
            }
            else
                return (false);

            // Starts at 1 because index 0 is the reference itself; atoms without a parent are
            // skipped but do not fail the op.
            for (int i = 1; i < _owner.SelectionList.Count; i++)
            {
                atom = _owner.SelectionList[i].Atom;

                if (atom.Parent == null) continue;

                atomBox = atom.BoundingBox;

                Rectangle clientRect = atom.Parent.ClientRect;

                if (_type == RepositionType.Width)
                {
                    atomBox.Width = referenceWidth;
                }
                else if (_type == RepositionType.Height)
                {
                    atomBox.Height = referenceHeight;
                }
                else if (_type == RepositionType.Size)
                {
                    atomBox.Width = referenceWidth;
                    atomBox.Height = referenceHeight;
                }

                // The new box is passed by reference together with the parent's client rectangle,
                // and whatever ValidateBoundingBox leaves in it is what gets assigned.
                Atom.Atom.ValidateBoundingBox(ref atomBox, clientRect);
                atom.BoundingBox = atomBox;
            }
            return (true);
        }
        /// <summary>
        /// Requires exactly two selected atoms that both pass HasCapability for the mask:
        /// _contentsCaps when swapping contents, _positionCaps when swapping positions.
        /// </summary>
        public static bool CanSwap(List<DesignSelection> selectionList, bool swapContents)
        {
            Capability caps = (swapContents == true) ? _contentsCaps : _positionCaps;
            if (selectionList.Count == 2 &&
               selectionList[0].Atom.HasCapability(caps) && selectionList[1].Atom.HasCapability(caps))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reposition swap of contents or layout
        /// </summary>
        protected bool RepositionSwap(bool swapContents)
        {
            if (!CanSwap(_owner.SelectionList, swapContents))
            {
                return false;
            }
            SwapObjects(_owner.SelectionList[0].Atom, _owner.SelectionList[1].Atom, swapContents);
            return true;
        }

        /// <summary>
        /// Exchanges either the children of two containers or the placement of two atoms. It is
        /// static, so callers can swap atoms that are not in a selection.
        /// </summary>
        public static void SwapObjects(Atom.Atom atom1, Atom.Atom atom2, bool swapContents)
        {
            if (swapContents == true)
            {
                // Both child lists are captured before either container is changed, so the second
                // container receives the first one's original children rather than what it was
                // just given. BuildChildList returns null for an atom without children.
                List<Atom.Atom> child1list = BuildChildList(atom1);
                List<Atom.Atom> child2list = BuildChildList(atom2);

                // An atom that is not an AtomOpen is not given new children, but its own children
                // were still captured and handed to the other atom.
                if (atom1 is AtomOpen container1) container1.SetChildrenList(child2list, false);
                if (atom2 is AtomOpen container2) container2.SetChildrenList(child1list, false);
            }
            else
            {
                // All of atom1's placement values are saved before any are overwritten. Without
                // this, atom2 would receive values that atom1 had just copied from it.
                AtomOpen parent1 = atom1.Parent;
                AtomOpen parent2 = atom2.Parent;
                Rectangle box1 = atom1.BoundingBox;
                Point location1 = atom1.GridLocation;
                int zorder1 = atom1.ZOrder;

                atom1.BoundingBox = atom2.BoundingBox;
                atom1.GridLocation = atom2.GridLocation;
                atom1.ZOrder = atom2.ZOrder;
                atom1.Parent = parent2;

                atom2.BoundingBox = box1;
                atom2.GridLocation = location1;
                atom2.ZOrder = zorder1;
                atom2.Parent = parent1;
            }
        }

        /// <summary>
        /// Counts the selected atoms that have non-empty plain text and the capability, exactly as
        /// RepositionAlphabetize filters them. At least two must qualify, so Execute's call will
        /// not fail on this test.
        /// </summary>
        public static bool CanAlphabetize(List<DesignSelection> selectionList, bool swapContents)
        {
            if (selectionList.Count < 2) return false;

            int selCount = selectionList.Count;
            int count = 0;

            Capability caps = (swapContents == true) ? _contentsCaps : _positionCaps;

            for (int i = 0; i < selCount; i++)
            {
                Atom.Atom atom = selectionList[i].Atom;
                string userText = atom.GetText(GetTextType.Plain, false, false, false);
                if (userText != null && userText.Length > 0 && atom.HasCapability(caps))
                {
                    count++;
                }
            }
            if (count >= 2) return true;
            return false;
        }

        /// <summary>
        /// Returns null when the atom is null or reports no children. Otherwise it returns a new
        /// list holding the current children of an AtomOpen, or an empty list if the atom is not
        /// one.
        /// </summary>
        private static List<Atom.Atom> BuildChildList(Atom.Atom atom)
        {
            if (atom == null || atom.HasChildren == false) return null;

            List<Atom.Atom> atoms = new List<Atom.Atom>();

            if (atom is AtomOpen container)
            {
                foreach (Atom.Atom child in container.Children)
                {
                    atoms.Add(child);
                }
            }
            return atoms;
        }

        /// <summary>
        /// Reposition alphabetize of contents or layout
        /// </summary>
        protected bool RepositionAlphabetize(bool swapContents)
        {
            // Puts the qualifying atoms in text order into the slots they occupy in reading order.
            // Slots are sorted by screen top, then left.
            int selCount = _owner.SelectionList.Count;
            if (selCount < 2) return false;

            List<AlphaItem> items = new List<AlphaItem>();
            List<AlphaPosition> positions = new List<AlphaPosition>();

            Capability caps = (swapContents == true) ? _contentsCaps : _positionCaps;

            for (int i = 0; i < selCount; i++)
            {
                Atom.Atom atom = _owner.SelectionList[i].Atom;
                string userText = atom.GetText(GetTextType.Plain, false, false, false);
                // Atoms with no text or without the capability are left out entirely, so they
                // neither move nor hold a slot.
                if (userText != null && userText.Length > 0 && atom.HasCapability(caps))
                {
                    // The item and the position snapshot are taken from the same atom at the same
                    // time, so both lists have the same length before sorting.
                    items.Add(new AlphaItem(atom));
                    positions.Add(new AlphaPosition(atom));
                }
            }
            if (items.Count < 2) return false;

            // After sorting, index i pairs the i-th alphabetical item with the i-th reading-order
            // slot. For example, "C" at top-left, "A" at top-right and "B" below give A to the
            // top-left slot, B to the top-right slot and C to the lower slot.
            items.Sort(AlphaItem.Compare);
            positions.Sort(AlphaPosition.Compare);

            if (swapContents == true)
            {
                // All child lists are captured before any container is changed. lists[i] belongs
                // to the i-th alphabetical atom, so contents already moved are not picked up
                // again.
                List<List<Atom.Atom>> lists = new List<List<Atom.Atom>>();

                for (int i = 0; i < items.Count; i++)
                {
                    lists.Add(BuildChildList(items[i].Atom));
                }

                for (int i = 0; i < positions.Count; i++)
                {
                    Atom.Atom iItem = items[i].Atom;
                    AlphaPosition iPos = positions[i];

                    // Nothing moves when the item is not a container, when the target slot's atom
                    // is not an AtomOpen, or when both are the same container.
                    if (iItem is AtomOpen container)
                    {
                        AtomOpen parent = iPos.Atom as AtomOpen;
                        if (parent != null && container != parent) parent.SetChildrenList(lists[i], false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    AlphaItem iItem = items[i];
                    AlphaPosition iPos = positions[i];

                    // Values come from the AlphaPosition snapshot, not from the atom in that slot,
                    // so an atom that has already moved does not affect later assignments.
                    iItem.Atom.BoundingBox = iPos.BoundingBox;
                    iItem.Atom.GridLocation = iPos.GridLocation;
                    iItem.Atom.ZOrder = iPos.ZOrder;
                    iItem.Atom.Parent = iPos.Parent;
                }
            }
            return true;
        }

        /// <summary>
        /// Needs at least two selected atoms that pass the capability test; atoms without it are
        /// ignored rather than blocking the shuffle.
        /// </summary>
        public static bool CanShuffle(List<DesignSelection> selectionList, bool swapContents)
        {
            int selCount = selectionList.Count;
            if (selCount < 2) return false;
            int count = 0;
            Capability caps = (swapContents == true) ? _contentsCaps : _positionCaps;
            for (int i = 0; i < selCount; i++)
            {
                if (selectionList[i].Atom.HasCapability(caps))
                {
                    count++;
                }
            }
            if (count >= 2) return true;
            return false;
        }

        /// <summary>
        /// Reposition shuffle of contents or layout
        /// </summary>
        protected bool RepositionShuffle(bool swapContents)
        {
            // Because CanShuffle passed, positions.Count is at least 2 after the loop below, so
            // r.Next always has a range of two or more.
            if (!CanShuffle(_owner.SelectionList, swapContents)) return false;

            int selCount = _owner.SelectionList.Count;
            List<AlphaPosition> positions = new List<AlphaPosition>();
            // index is sized to the whole selection. Only the first positions.Count slots are used,
            // one per item with the capability.
            int[] index = new int[selCount];

            Capability caps = (swapContents == true) ? _contentsCaps : _positionCaps;

            for (int i = 0; i < selCount; i++)
            {
                if (_owner.SelectionList[i].Atom.HasCapability(caps))
                {
                    // index starts as the identity permutation over the capable atoms, and
                    // positions.Count at that moment is the slot being added.
                    index[positions.Count] = positions.Count;
                    positions.Add(new AlphaPosition(_owner.SelectionList[i].Atom));
                }
            }

            //shuffle the index
            Random r = new Random();
            // Performs 10000 random pair swaps over the used index range. For example, with 3
            // capable items each pass swaps two of indices 0 to 2, and a pair may be the same
            // index.
            for (int first = 0; first < 10000; first++)
            {
                // Random.Next(n) returns a value from 0 to n-1, so only the slots filled above
                // take part.
                int index1 = r.Next(positions.Count);
                int index2 = r.Next(positions.Count);
                int value = index[index1];
                index[index1] = index[index2];
                index[index2] = value;
            }

            if (swapContents == true)
            {
                // Each list holds the children of positions[i].Atom, captured before any container
                // is replaced.
                List<List<Atom.Atom>> lists = new List<List<Atom.Atom>>();

                for (int i = 0; i < positions.Count; i++)
                {
                    lists.Add(BuildChildList(positions[i].Atom));
                }

                // The loop runs over positions.Count and takes each item from positions by i.
                // Each i is paired with the slot at index[i].
                for (int i = 0; i < positions.Count; i++)
                {
                    Atom.Atom iItem = positions[i].Atom;
                    // The atom at i is sent to the snapshot at index[i]; index is a permutation,
                    // so every slot is used exactly once.
                    AlphaPosition iPos = positions[index[i]];

                    if (iItem is AtomOpen container)
                    {
                        AtomOpen parent = iPos.Atom as AtomOpen;
                        // The children taken from atom i go into the container at slot index[i].
                        // This is skipped when atom i is not a container, the target is not an
                        // AtomOpen, or both are the same.
                        if (parent != null && container != parent) parent.SetChildrenList(lists[i], false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    Atom.Atom iItem = positions[i].Atom;
                    AlphaPosition iPos = positions[index[i]];

                    // Placement is read from the snapshot taken before the loop, so atoms already
                    // moved in this loop do not change the values given to later ones.
                    iItem.BoundingBox = iPos.BoundingBox;
                    iItem.GridLocation = iPos.GridLocation;
                    iItem.ZOrder = iPos.ZOrder;
                    iItem.Parent = iPos.Parent;
                }
            }
            return true;
        }

        /// <summary>
        /// Reposition center
        /// </summary>
        protected bool RepositionCenter()
        {
            // Each bin's offset is computed once from the bin's extents and client rectangle.
            // Every movable, sizable item in the bin is then shifted by that offset, so the group
            // keeps its internal layout.
            List<CenteringBin> bins = new List<CenteringBin>();
            List<CenteringItem> items = new List<CenteringItem>();

            UiOp.BinSelections(_owner.SelectionList, bins, items);
            for (int id = 0; id < bins.Count; id++)
            {
                CenteringBin bin = bins[id];
                // The rectangles are integers, so the halving truncates. For example, a client
                // width of 200 with extents 51 wide at X 30 gives (200 - 51) / 2 - 30 = 74 - 30 =
                // 44.
                float hDelta = (bin.ClientRect.Width - bin.ExtentsRect.Width) / 2 - bin.ExtentsRect.X;
                float vDelta = (bin.ClientRect.Height - bin.ExtentsRect.Height) / 2 - bin.ExtentsRect.Y;

                for (int ii = 0; ii < items.Count; ii++)
                {
                    CenteringItem item = items[ii];
                    if (item.Bin == bin)
                    {
                        // Items lacking the capability stay put even though they counted toward
                        // the bin's extents.
                        if ((item.Atom.HasCapability(Capability.Sizable | Capability.Movable)))
                        {
                            Rectangle rc = item.Atom.BoundingBox;

                            if (_type == RepositionType.Center || _type == RepositionType.HCenter)
                            {
                                rc.X += (int)(hDelta + 0.5f);
                            }
                            if (_type == RepositionType.Center || _type == RepositionType.VCenter)
                            {
                                rc.Y += (int)(vDelta + 0.5f);
                            }
                            item.Atom.BoundingBox = rc;

                            // Labels are also given centered horizontal justification, so their
                            // text is centered as well as their box.
                            if (item.Atom is Label label)
                                label.HorzJust = HorizontalJust.Center;
                        }
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Reposition fill
        /// </summary>
        protected bool RepositionFill()
        {
            // Scales each bin's group so that its extents fill the client area measured from
            // origin 0,0. Every sizable item keeps its relative position and size inside the
            // group.
            List<CenteringBin> bins = new List<CenteringBin>();
            List<CenteringItem> items = new List<CenteringItem>();

            UiOp.BinSelections(_owner.SelectionList, bins, items);
            for (int id = 0; id < bins.Count; id++)
            {
                CenteringBin bin = bins[id];
                RectangleF oldClientRect = new RectangleF();
                oldClientRect = bin.ClientRect;
                oldClientRect.X = oldClientRect.Y = 0;

                // Used only when the extents have zero width or height. The divisor is the item
                // count over all bins, not just this one.
                float hScale = 1.0f / items.Count;
                float vScale = 1.0f / items.Count;

                if (bin.ExtentsRect.Width > 0)
                {
                    // For example, a 400 x 300 client with extents (50,20,200,100) gives hScale 2
                    // and vScale 3. Item (50,20,100,50) becomes (0,0,200,150), and item
                    // (150,70,100,30) becomes (200,150,200,90).
                    hScale = oldClientRect.Width / bin.ExtentsRect.Width;
                }
                if (bin.ExtentsRect.Height > 0)
                {
                    vScale = oldClientRect.Height / bin.ExtentsRect.Height;
                }
                for (int ii = 0; ii < items.Count; ii++)
                {
                    CenteringItem item = items[ii];
                    if (item.Bin == bin)
                    {
                        if ((item.Atom.HasCapability(Capability.Sizable)))
                        {
                            Rectangle itemRc = item.BoundingBox;
                            float w;
                            float h;
                            // An item with zero width or height is given the client's full span
                            // times the scale instead.
                            if (itemRc.Width > 0)
                            {
                                w = itemRc.Width * hScale;
                            }
                            else
                            {
                                w = oldClientRect.Width * hScale;
                            }
                            if (itemRc.Height > 0)
                            {
                                h = itemRc.Height * vScale;
                            }
                            else
                            {
                                h = oldClientRect.Height * vScale;
                            }
                            RectangleF newRect = new RectangleF(oldClientRect.X + (itemRc.X - bin.ExtentsRect.X) * hScale, oldClientRect.Y + (itemRc.Y - bin.ExtentsRect.Y) * vScale, w, h);
                            // Rectangle.Round rounds each float field to the nearest integer, so
                            // neighbouring items can be a pixel off after scaling.
                            item.Atom.BoundingBox = Rectangle.Round(newRect);
                        }
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Lays each bin's items out as a grid of equal cells, separated by the given spacing. The
        /// cells fill either the bin's extents or, when inParent is true, the parent's client area
        /// from origin 0,0.
        /// </summary>
        protected bool RepositionGridify(int xSpacing, int ySpacing, bool inParent)
        {
            List<CenteringBin> bins = new List<CenteringBin>();
            List<CenteringItem> items = new List<CenteringItem>();

            UiOp.BinSelections(_owner.SelectionList, bins, items);
            for (int id = 0; id < bins.Count; id++)
            {
                CenteringBin bin = bins[id];
                // Rows are dimension 0 and columns dimension 1; a null model means this bin is
                // left unchanged.
                GridModelItem[,] model = OpHelpers.BuildGridModel(items, bin);
                if (model != null)
                {
                    int columnCount = model.GetUpperBound(1) + 1;
                    int rowCount = model.GetUpperBound(0) + 1;
                    Rectangle sizeRect;

                    if (inParent == true)
                    {
                        sizeRect = bin.ClientRect;
                        sizeRect.X = sizeRect.Y = 0;
                    }
                    else
                    {
                        sizeRect = bin.ExtentsRect;
                    }

                    // Integer division drops the remainder, which is split to center the grid. For
                    // example, width 102, 3 columns and spacing 5 give cellWidth 92 / 3 = 30 and
                    // totalWidth 100, so X moves right by 1.
                    int cellWidth = (sizeRect.Width - (columnCount - 1)*xSpacing) / columnCount;
                    int cellHeight = (sizeRect.Height - (rowCount - 1)*ySpacing) / rowCount;
                    int totalWidth = cellWidth*columnCount + xSpacing*(columnCount-1);
                    int totalHeight = cellHeight*rowCount + ySpacing*(rowCount-1);

                    sizeRect.X = sizeRect.X + (sizeRect.Width - totalWidth)/2;
                    sizeRect.Y = sizeRect.Y + (sizeRect.Height - totalHeight)/2;

                    for (int r = 0; r < rowCount; r++)
                    {
                        for (int c = 0; c < columnCount; c++)
                        {
                            GridModelItem item = model[r,c];
                            // Stops placing the rest of this row at the first empty cell, and then
                            // moves on to the next row.
                            if (item == null) break;
                            item.Item.Atom.BoundingBox = new Rectangle(sizeRect.X + c*(cellWidth + xSpacing), sizeRect.Y + r*(cellHeight + ySpacing), cellWidth, cellHeight);
                        }
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Masks passed to HasCapability. The contents variant is used by every contents operation,
        /// and the position variant by position swaps and by the capability check in the center
        /// helper.
        /// </summary>
        protected static Capability _contentsCaps = Capability.Movable | Capability.AcceptChildren;
        protected static Capability _positionCaps = Capability.Sizable | Capability.Movable;

        /// <summary>
        /// Pairs an atom with its plain text, read once at construction, so that sorting compares
        /// cached strings.
        /// </summary>
        private class AlphaItem
        {
            public Atom.Atom Atom;
            public string UserText;
            public AlphaItem(Atom.Atom atom)
            {
                Atom = atom;

                if (Atom != null)
                {
                    UserText = Atom.GetText(GetTextType.Plain, false, false, false);
                }
            }
            /// <summary>
            /// Atoms with null text sort first, and the rest are ordered by string.CompareTo, which
            /// compares using the current culture.
            /// </summary>
            public static int Compare(AlphaItem item1, AlphaItem item2)
            {
                if (item1.UserText == null)
                {
                    if (item2.UserText == null) return 0;
                    return -1;
                }
                if (item2.UserText == null) return 1;
                return item1.UserText.CompareTo(item2.UserText);
            }
        }

        /// <summary>
        /// Snapshot of an atom's placement taken before anything moves. The alphabetize and shuffle
        /// helpers assign from these copies, not from live atoms, so they are not affected by moves
        /// made earlier in the same loop.
        /// </summary>
        private class AlphaPosition
        {
            public Atom.Atom Atom;
            public AtomOpen Parent;
            public Point GridLocation;
            public int ZOrder;
            public Rectangle BoundingBox;
            public Rectangle ScreenRect;

            public AlphaPosition(Atom.Atom atom)
            {
                Atom = atom;

                if (Atom != null)
                {
                    Parent = Atom.Parent;
                    GridLocation = Atom.GridLocation;
                    ZOrder = Atom.ZOrder;
                    BoundingBox = Atom.BoundingBox;
                    ScreenRect = Atom.ScreenRect;
                }
            }
            /// <summary>
            /// Orders by screen top, then by left, which is reading order. Null entries sort first.
            /// </summary>
            public static int Compare(AlphaPosition item1, AlphaPosition item2)
            {
                int result;

                if (item1 == null)
                {
                    if (item2 == null) return 0;
                    return -1;
                }
                if (item2 == null) return 1;
                result = item1.ScreenRect.Y.CompareTo(item2.ScreenRect.Y);
                if (result != 0)
                    return result;
                return item1.ScreenRect.X.CompareTo(item2.ScreenRect.X);
            }
        }
    }
}
