using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing;

/// <summary>An AtomDC that draws a whole hierarchy, placing its root at the origin.</summary>
public class AtomDrawDC : NoClippingAtomDC
{
    /// <summary>The root of the hierarchy being drawn</summary>
    private readonly Atom.Atom _root;

    /// <summary>The constructor.</summary>
    /// <param name="root">The root of the hierarchy for context.</param>
    /// <param name="textMeasurementService">Text width calculator.</param>
    public AtomDrawDC(Atom.Atom root, Rubicon.ITextMeasurementService textMeasurementService)
        : base(textMeasurementService)
    {
        // The client space is sized to the root, so the whole hierarchy fits whatever its position
        // in its parent.
        _root = root;
        Resize(_root.Size);
    }

    /// <summary>Adds the update, detaching the root from its parent and moving it to the origin</summary>
    public override void AddRendererUpdate(AtomRenderData update)
    {
        // Only the root's update is rewritten; children keep positions relative to their parent
        // and move along with it.
        if (update.AtomId == _root.UniqueId)
        {
            // With no parent, the root becomes top-level in this context, so its old parent's
            // offset is not applied.
            update.ParentAtomId = null;
            // Keeps the size and drops the offset, so a root at (40, 25) with size 100x50 becomes
            // (0, 0, 100, 50).
            update.Rect = new AtomRect(0, 0, update.Rect.Width, update.Rect.Height);
        }

        base.AddRendererUpdate(update);
    }

    /// <summary>This context draws everything, as for printing or saving an image.</summary>
    public override bool IsPrintDc => true;
}
