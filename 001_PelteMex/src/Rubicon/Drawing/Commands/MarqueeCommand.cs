/*
 * Tells the renderer to show or hide a marquee rectangle. It is tied to no atom, so its
 * affected-id list is always empty.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.Commands
{
    class MarqueeCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.Marquee;

        public AtomRect Rect { get; }

        public bool Visible { get; }

        public MarqueeCommand(AtomRect rect, bool visible)
        {
            Rect = rect;
            Visible = visible;
        }

        public IReadOnlyCollection<string> GetAffectedAtomsIds() => Array.Empty<string>();
    }
}
