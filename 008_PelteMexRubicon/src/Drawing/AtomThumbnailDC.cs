using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing;

/// <summary>An AtomDC that uses the transform as-is.</summary>
public class AtomThumbnailDC : AtomDrawDC
{
    /// <summary>The constructor.</summary>
    /// <param name="root">The root of the hierarchy for context.</param>
    /// <param name="textMeasurementService">Text width calculator, if this is used on the ui thread.</param>
    public AtomThumbnailDC(Atom.Atom root, Rubicon.ITextMeasurementService textMeasurementService)
        : base(root, textMeasurementService)
    { }
}
