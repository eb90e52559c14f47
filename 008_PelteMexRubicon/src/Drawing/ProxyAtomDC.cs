using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    ///  A light weight implementation of AtomDC that forces the usage of a separate DC to draw an atom,
    ///  while text is still measured by the parent DC.
    /// </summary>
    public class ProxyAtomDC : NoClippingAtomDC
    {
        private readonly AtomDC _parent;

        /// <summary>
        /// No measurement service of its own; text measurement is passed to the parent instead.
        /// Calls to SplitAt or SplitAtExact here would dereference null.
        /// </summary>
        public ProxyAtomDC(AtomDC parent) : base(null!)
        {
            _parent = parent;
        }

        /// <summary>
        /// Measures with the parent's service so that text sizes match those of the surrounding
        /// text.
        /// </summary>
        public override TextMeasurement MeasureText(string text, AtomFont font)
            => _parent.MeasureText(text, font);
    }
}
