/*
 * Reports spray progress for one atom with a copied array of items. The parameterless constructor
 * instead gives a Complete state with no atom, no items and no affected ids.
 */
using PelteMex.AppManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Commands
{
    class SprayCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type => AtomCommandType.Spray;

        public string AtomId { get; }

        public ArrayOpItem[] Items { get; }

        public AtomSprayState State { get; }
        public SprayCommand(string atomId, List<ArrayOpItem> items)
        {
            AtomId = atomId;
            // ToArray copies the list, so later changes to the list do not reach the command; a
            // null list throws.
            Items = items.ToArray();
            State = AtomSprayState.Spray;
            _affectedAtomIds = atomId != null ? new[] { atomId } : Array.Empty<string>();
        }

        public SprayCommand()
        {
            State = AtomSprayState.Complete;
            _affectedAtomIds = Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }
}
