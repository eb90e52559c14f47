/*
 * Describes pending-selection progress for one atom as a percentage, a color and a style, with
 * that atom as the only affected id.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class PendingSelectionCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.PendingSelection;

        public string AtomId { get; }

        public int? Percentage { get; }
        
        public Color HighlightColor { get; }

        public PendingSelectionStyle Style { get; }

        /// <summary>
        /// Callers that omit a style get the Clock style.
        /// </summary>
        public PendingSelectionCommand(string atomId, int percentSelected, Color highlightColor) : 
            this(atomId, percentSelected, highlightColor, PendingSelectionStyle.Clock) { }

        public PendingSelectionCommand(string atomId, int percentSelected, Color highlightColor, PendingSelectionStyle style)
        {
            AtomId = atomId;
            // Percentage is nullable, but both constructors assign it from an int, so it is never
            // null when built here.
            Percentage = percentSelected;
            HighlightColor = highlightColor;
            Style = style;
            _affectedAtomIds = new[] { atomId };
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }
}
