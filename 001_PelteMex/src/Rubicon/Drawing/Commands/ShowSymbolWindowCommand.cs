/*
 * Asks the renderer to show a symbol image for an atom. MessageWindowRenderer sends a null image
 * to hide it, and a null id gives no affected atoms.
 */
using PelteMex.Rubicon.Drawing.Shapes;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class ShowSymbolWindowCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.ShowSymbolWindowCommand;

        public string AtomId { get; }

        public ImageDrawShape SmartSym { get; }

        public ShowSymbolWindowCommand(string atomId, ImageDrawShape smartSym)
        {
            AtomId = atomId;
            SmartSym = smartSym;
            _affectedAtomIds = atomId != null ? new[] { atomId } : Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }
}
