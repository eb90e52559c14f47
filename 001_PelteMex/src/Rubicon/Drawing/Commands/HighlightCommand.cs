/*
 * Immutable message telling the renderer to switch an atom's highlight on or off, with a given
 * color, style and zoom flag.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class HighlightCommand : IAtomRendererCommand
    {
        private readonly string[] _affectedAtomIds;

        public AtomCommandType Type { get; } = AtomCommandType.Highlight;

        public string AtomId { get; }
        
        public bool HighlightOn { get; }
        
        public Color HighlightColor { get; }

        public HighlightStyle HighlightStyle { get; }

        public bool IsZoomed { get; }

        public HighlightCommand(string atomId, bool highlightOn, Color highlightColor, HighlightStyle highlightStyle, bool isZoomed)
        {
            AtomId = atomId;
            HighlightOn = highlightOn;
            HighlightColor = highlightColor;
            HighlightStyle = highlightStyle;
            IsZoomed = isZoomed;
            // The affected-id list is built once here and always holds exactly one entry, the
            // given atom id, even when that id is null.
            _affectedAtomIds = new[] { atomId };
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => _affectedAtomIds;
    }
}
