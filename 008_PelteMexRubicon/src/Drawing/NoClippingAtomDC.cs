using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// A drawing context that doesn't clip atoms
    /// </summary>
    public class NoClippingAtomDC : AtomDC
    {
        public NoClippingAtomDC(Rubicon.ITextMeasurementService textMeasurementService) : base(textMeasurementService)
        {
        }

        /// <summary>Nothing should be clipped, we always draw.</summary>
        public override bool IsInvalidated() => true;

        /// <summary> Doesn't clip anything, just builds up the transform. </summary>
        public override bool SetClientSpace(AtomMatrix transform, Rectangle clipRect)
        {
            // Still called so the transform builds up for child atoms; only the visibility result
            // is thrown away.
            base.SetClientSpace(transform, clipRect);
            return true;
        }

        /// <summary>
        /// Never reports an atom as already rendered, so every atom gets a full render update.
        /// </summary>
        public override bool HasBeenRendered(Atom.Atom atom) => false;
    }
}
