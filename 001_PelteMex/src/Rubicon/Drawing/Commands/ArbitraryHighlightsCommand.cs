using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class ArbitraryHighlightsCommand : IAtomRendererCommand
    {  
        public AtomCommandType Type => AtomCommandType.ArbitraryHighlights;
        public Color HighlightColor { get; }
        public AtomRect[] Areas { get; }
        public bool RemovePrevious { get; }

        // "areas" paramaeter refers to local client rect coordinates
        public ArbitraryHighlightsCommand(AtomRect[] areas, Color highlightColor, bool removePrevious = true)
        {
            this.Areas = areas;
            this.HighlightColor = highlightColor;
            this.RemovePrevious = removePrevious;
        }
        
        public IReadOnlyCollection<string> GetAffectedAtomsIds()
        {
            // arbitrary highlights are their own type of atom to be rendered
            return [];
        }
    }
}
