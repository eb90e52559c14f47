/*
 * Sends the full set of selected atoms, each as an id with a frame style, caps and an inside flag,
 * and reports those ids as affected.
 */
using PelteMex.AppManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class SetSelectedAtomsCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.Selected;

        public IReadOnlyList<SelectedAtom> Atoms { get; }

        /// <summary>
        /// Because of the null-conditional Select, a null list flows through as a null sequence
        /// instead of throwing.
        /// </summary>
        public SetSelectedAtomsCommand(DesignSelectionList list) : 
            this(list?.Select(d => new SelectedAtom(d.Atom.UniqueId, d.SelectionFrameStyle, d.SelectionFrameCaps, d.Inside))) 
        { }

        public SetSelectedAtomsCommand(IEnumerable<SelectedAtom> selectedAtoms)
        {
            // ToArray snapshots the sequence once. A null input leaves Atoms null and the affected
            // list empty; an empty input also gives an empty affected list.
            var atoms = selectedAtoms?.ToArray();
            Atoms = atoms;
            _affectedAtomIds = atoms != null && atoms.Length > 0 ? Array.ConvertAll(atoms, a => a.Id) : Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }

    public class SelectedAtom
    {
        public SelectedAtom(string id, SelectionFrameStyle style, SelectionFrameCaps caps, bool inside)
        {
            Id = id;
            Style = style;
            Caps = caps;
            Inside = inside;
        }

        public string Id { get; }

        public SelectionFrameStyle Style { get; }

        public SelectionFrameCaps Caps { get; }

        public bool Inside { get; }
    }
}
