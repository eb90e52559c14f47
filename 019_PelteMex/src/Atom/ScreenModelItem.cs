/*
 * Describes one selectable screen area for the screen model: the target atom, its rectangle, an
 * identifier, an audio cue and flags. Setting Highlighted or PendingSelectionPercentage sends the
 * change straight to the helper returned by ScreenModelHelperFactory.Create, which therefore must
 * be registered before these setters run.
 */
using System;
using System.Drawing;
using System.Windows;
using PelteMex.LWData;
using PelteMex.Core;

namespace PelteMex.Atom
{
    public class ScreenModelItem : IScreenModelItem
    {
        private bool _highlighted;
        private int _PendingSelectionPercentage;

        public ScreenModelItemFlags Flags { get; set; }
        public Atom TargetAtom { get; set; }
        public bool IsTargetInsideAtom { get; set; }
        public System.Drawing.Rectangle BoundingBox { get; set; }
        public int Identifier { get; set; }
        public string AudioCue { get; set; }
        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                _highlighted = value;

                // For an area inside an atom, only turning the highlight on makes a call, and it
                // draws the plain rectangle. Turning it off makes no call.
                if (IsTargetInsideAtom == false)
                    ScreenModelHelperFactory.Create().
                        HighlightScreenModelItem(this, _highlighted, this.HighlightStyle, HighlightColor, Zoomed);
                else
                {
                    if (_highlighted)
                        ScreenModelHelperFactory.Create().HighlightArbitraryScreenArea(BoundingBox, HighlightColor, false);
                }
            }
        }
        public System.Drawing.Color HighlightColor { get; set; }
        public bool Zoomed { get; set; }

        public int PendingSelectionPercentage
        {
            get { return _PendingSelectionPercentage; }
            set
            {
                // The value is clamped to 0 to 100, so 150 is stored as 100. The helper is called
                // only when the clamped value differs from the old one, so setting 120 again after
                // 100 makes no call.
                int startingValue = _PendingSelectionPercentage;
                _PendingSelectionPercentage = value;

                if (_PendingSelectionPercentage < 0)
                {
                    _PendingSelectionPercentage = 0;
                }
                if (_PendingSelectionPercentage > 100)
                {
                    _PendingSelectionPercentage = 100;
                }

                if (startingValue != _PendingSelectionPercentage)
                {
                    ScreenModelHelperFactory.Create().ShowPendingSelection(this, (ushort) _PendingSelectionPercentage,
                        HighlightColor);
                }
            }
        }

        public HighlightStyle HighlightStyle { get; set; } = HighlightStyle.Outline;

        public string ExternalId
        {
            get { return TargetAtom?.UniqueId; }
        }

        public bool IsInjected
        {
            get { return false; }
        }

        /// <summary>
        /// Uses the atom's screen rectangle, identifier 0 and no audio cue. The atom must not be
        /// null because its ScreenRect is read.
        /// </summary>
        public ScreenModelItem(Atom atom, ScreenModelItemFlags flags)
            : this(atom, atom.ScreenRect, 0, null, flags)
        {
        }

        public ScreenModelItem(Atom atom, System.Drawing.Rectangle rect, int identifier, string audioCue,
            ScreenModelItemFlags flags, bool isTargetInsideAtom = false)
        {
            TargetAtom = atom;
            BoundingBox = rect;
            Identifier = identifier;
            AudioCue = audioCue;
            Flags = flags;
            IsTargetInsideAtom = isTargetInsideAtom;
        }

        public void DoExternalSelection()
        {
        }
    }
}
