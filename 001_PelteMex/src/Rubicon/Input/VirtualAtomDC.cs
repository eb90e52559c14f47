using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Drawing context of the virtual main window, which has no screen: it keeps transform, clip and
/// size like any AtomDC, but drops render updates since no renderer receives them.
/// </summary>
public class VirtualAtomDC : AtomDC
{
    public VirtualAtomDC(ITextMeasurementService textMeasurementService) : base(textMeasurementService)
    {
    }

    public override void AddRendererUpdate(AtomRenderData update)
    {
    }
}
