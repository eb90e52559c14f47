/*
 * Defines two single-atom commands: one sets the hovered atom with a frame style, and the other
 * sets the move target. In both, a null id means no atom, and the affected-id list is then empty
 * rather than holding null.
 */
using PelteMex.AppManager;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class SetHoverAtomCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.Hover;

        public string AtomId { get; }

        public SelectionFrameStyle Style { get; }

        public SetHoverAtomCommand(string atomId, SelectionFrameStyle style)
        {
            AtomId = atomId;
            Style = style;
            _affectedAtomIds = atomId != null ? new[] { atomId } : Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }

    /// <summary>
    /// Mirrors SetHoverAtomCommand but carries no style.
    /// </summary>
    class SetMoveTargetCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.MoveTarget;

        public string AtomId { get; }

        public SetMoveTargetCommand(string atomId)
        {
            AtomId = atomId;
            _affectedAtomIds = atomId != null ? new[] { atomId } : Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }
}
