/*
 * Carries a freeform button's id, its vertex list and its move state to the renderer. It names no
 * affected atoms, so GetAffectedAtomsIds returns an empty array.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    class FreeformCreationCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.FreeformCreationCommand;

        public string AtomId { get; }

        public AtomPoint[] Verts { get; }

        public FreeformMoveState State { get; }

        public FreeformCreationCommand(FreeformButton atom, FreeformMoveState state, AtomPoint[] verts)
        {
            AtomId = atom.UniqueId;
            State = state;
            // The vertex array is stored as given, not copied.
            Verts = verts;
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => Array.Empty<string>();
    }
}
