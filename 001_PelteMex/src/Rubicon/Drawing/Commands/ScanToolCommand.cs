/*
 * Packages the scan tool's state for the renderer. The main constructor snapshots each scannable
 * atom into a ScanAtom and copies the active and hot selections into SelectedAtom values. The
 * parameterless constructor builds a Complete-state command with no affected atoms and leaves
 * ScanableAtoms and both groups null.
 */
using PelteMex.Atom;
using PelteMex.AppManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Commands
{
    class ScanToolCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type => AtomCommandType.ScanTool;

        public IReadOnlyList<ScanAtom> ScanableAtoms { get; }

        public AtomScanState State { get; }

        public SelectedAtom ActiveGroup { get; }

        public SelectedAtom HotGroup { get; }
        public ScanToolCommand(List<Atom.Atom> scanableAtoms, DesignSelection activeGroup, DesignSelection hotGroup, int overlayWidth, int overlayHeight)
        {
            // Each atom's parent must be non-null. ScanOrder is kept only when the parent uses
            // Custom group scanning and is null otherwise. Every ScanAtom gets the same overlay
            // size.
            ScanableAtoms = scanableAtoms.Select(a => new ScanAtom(a.UniqueId, a.Parent.GroupScanType == GroupScanType.Custom ? a.ScanOrder : null, overlayWidth, overlayHeight, a.IsScanGroup())).ToArray();
            _affectedAtomIds = scanableAtoms.Count == 0 ? Array.Empty<string>() : scanableAtoms.Select(a => a.UniqueId).ToArray();
            State = AtomScanState.ScanTool;

            // A null activeGroup or hotGroup leaves the matching property null.
            if (activeGroup != null)
            {
                ActiveGroup = new SelectedAtom(activeGroup.Atom.UniqueId, activeGroup.SelectionFrameStyle, activeGroup.SelectionFrameCaps, activeGroup.Inside);
            }

            if (hotGroup != null)
            {
                HotGroup = new SelectedAtom(hotGroup.Atom.UniqueId, hotGroup.SelectionFrameStyle, hotGroup.SelectionFrameCaps, hotGroup.Inside);
            }
        }

        public ScanToolCommand()
        {
            State = AtomScanState.Complete;
            _affectedAtomIds = Array.Empty<string>();
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }

    /// <summary>
    /// Per-atom scan snapshot holding the id, an optional order, the overlay size and whether the
    /// atom is a scan group.
    /// </summary>
    class ScanAtom
    {
        public ScanAtom(string id, int? scanOrder, int overlayWidth, int overlayHeight, bool groupSeletable)
        {
            Id = id;
            ScanOrder = scanOrder;
            OverlayWidth = overlayWidth;
            OverlayHeight = overlayHeight;
            GroupSelectable = groupSeletable;
        }

        public string Id { get; }

        public int? ScanOrder { get; }

        public int OverlayWidth { get; }

        public int OverlayHeight { get; }

        public bool GroupSelectable { get; }
    }
}
