/*
 * Renderer commands that move atoms. Each carries atom ids, optionally with screen locations, plus
 * a move state and copy and transparency flags. The affected ids it reports are the moved atom
 * ids, which decide whether an async send forces drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.AppManager;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class AtomMoveCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.Move;
        public IReadOnlyList<MoveAtom> Atoms { get; }
        public AtomMoveState MoveState { get; }
        public bool IsCopy { get; }
        public bool IsTransparent { get; }

        private readonly string[] _affectedAtomIds;
        
        public AtomMoveCommand(IEnumerable<MoveItem> atoms, AtomMoveState moveState, bool isCopy = false,
            bool isTransparent = false)
        {
            // Locations come from each item's CurPageScreenRect corner, rounded to whole pixels by
            // Point.Round; for example, (10.6, 3.4) becomes (11, 3).
            var atomArray = atoms.Select(a => new MoveAtom(a.Atom.UniqueId, Point.Round(a.CurPageScreenRect.Location))).ToArray();
            MoveAtom[] atomDataArray = atomArray;
            this.Atoms = atomDataArray;
            MoveState = moveState;
            IsCopy = isCopy;
            IsTransparent = isTransparent;
            _affectedAtomIds = Array.ConvertAll(atomDataArray, a => a.Id);
        }

        public AtomMoveCommand(IEnumerable<string> atomIds, AtomMoveState moveState, bool isCopy,
            bool isTransparent)
        {
            // An incoming string[] is reused, not copied, as the affected id list.
            var atomIdArray = atomIds as string[] ?? atomIds.ToArray();
            this.Atoms = Array.ConvertAll(atomIdArray, id => new MoveAtom(id));
            MoveState = moveState;
            IsCopy = isCopy;
            IsTransparent = isTransparent;
            _affectedAtomIds = atomIdArray;
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds()
        {
            return _affectedAtomIds;
        }
    }
    
    public class MoveAtom
    {
        public MoveAtom(string id, Point? location = null)
        {
            Id = id;
            // A null location stays null through the lifted conversion.
            Location = (Drawing.AtomRenderers.RenderData.AtomPoint?)location;
        }

        public string Id { get; }
        public Drawing.AtomRenderers.RenderData.AtomPoint? Location { get; }
    }
}
