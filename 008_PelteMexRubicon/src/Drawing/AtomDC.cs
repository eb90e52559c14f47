using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>Common drawing context for Atom hierarchies</summary>
    public class AtomDC : IAtomDC
    {
        /// <summary>Invalidate rectangle meaning the whole area is invalidated</summary>
        public static Rectangle InvalidateAll { get; } = new Rectangle(-1, -1, -1, -1);

        /// <summary>The current hierarchy tranform</summary>
        public AtomMatrix Transform { get; private set; }

        /// <summary>Size of the AtomDC client space</summary>
        public Size Size { get; private set; }

        /// <summary>Text measurement used for splitting and measuring text</summary>
        private readonly ITextMeasurementService? _textMeasurementService;

        /// <summary>Current client space clip rect</summary>
        private Rectangle _clientClipRect;

        /// <summary>Current invalidation area in client space</summary>
        private Rectangle? _invalidateRect;

        /// <summary>Atoms that have been updated since the last render cycle</summary>
        private List<AtomRenderData>? _atomUpdates;

        /// <summary>The atom renderer updates from the last rendering cycle</summary>
        private HashSet<string>? _lastAtomUpdates;

        /// <summary>Constructor</summary>
        /// <param name="textMeasurementService">Text width measurement used by Atom himself (canvas) </param>
        public AtomDC(ITextMeasurementService textMeasurementService)
        {
            // Can be null when a subclass passes null, as ProxyAtomDC does; the measuring methods
            // below must then be overridden or never called.
            _textMeasurementService = textMeasurementService;

            Transform = new AtomMatrix();
        }

        /// <summary>
        /// Returns the split index that the measurement service computes for text that must fit
        /// within maxWidth.
        /// </summary>
        public virtual int SplitAt(string text, AtomFont font, float maxWidth) =>
            _textMeasurementService!.SplitAt(new TextSplitRequest(text, font, maxWidth));

        public virtual int SplitAtExact(string text, AtomFont font, float maxWidth) =>
            _textMeasurementService!.SplitAtExact(new TextSplitRequest(text, font, maxWidth));

        public virtual TextMeasurement MeasureText(string text, AtomFont font) =>
            _textMeasurementService!.MeasureText(new TextMeasureRequest(text, font));

        /// <summary>Sets the current client space, sums matrices and intersects clip rectangles</summary>
        public bool SetClientSpace(AtomMatrix transform, Size sz) =>
            SetClientSpace(transform, new Rectangle(Point.Empty, sz));

        /// <summary>Sets the current client space, sums matrices and intersects clip rectangles</summary>
        public virtual bool SetClientSpace(AtomMatrix transform, Rectangle clipRect)
        {
            // A null transform keeps the current transform; the clip rectangle is still
            // intersected.
            if (transform != null)
            {
                // Use the prepend operation, since the AtomMatrix.Clone() returns the standard matrix order.
                Transform.Multiply(transform, AtomMatrixOrder.Prepend);
            }

            // The clip rectangle is mapped into client space so it can be intersected with the
            // clip built up so far.
            var aRectInClientSpc = Transform.TransformRect(clipRect);
            // Clipping only ever shrinks until ResetClipping or SetState; nested client spaces
            // narrow the area step by step.
            _clientClipRect.Intersect(aRectInClientSpc);

            // False when the clip is empty or lies wholly outside the client area, meaning nothing
            // in this space can show.
            return !_clientClipRect.Size.IsEmpty && _clientClipRect.IntersectsWith(new Rectangle(Point.Empty, Size));
        }

        /// <summary>Returns true if we should draw this object</summary>
        public virtual bool IsInvalidated()
        {
            // No invalidate rectangle means everything is invalid, so every object is drawn.
            if (_invalidateRect.HasValue)
            {
                return _invalidateRect.Value.IntersectsWith(_clientClipRect);
            }

            return true;
        }

        /// <summary>Resets the area that needs to be invalidated </summary>
        public void StartNewRenderCycle(Rectangle invalidateRect, HashSet<string>? lastRenderedAtoms)
        {
            // Starts an empty update list; AddRendererUpdate fails on the null list unless this
            // has been called first.
            _atomUpdates = [];
            _lastAtomUpdates = lastRenderedAtoms;

            // The InvalidateAll sentinel (-1, -1, -1, -1) is stored as null, which IsInvalidated
            // treats as redraw everything.
            _invalidateRect = invalidateRect == InvalidateAll ? null : invalidateRect;

            // Each cycle starts from the identity transform and an unbounded clip, so no state
            // from the previous cycle is carried over.
            ResetClipping();
        }

        /// <summary>Returns true if the atom has already been rendered </summary>
        /// <param name="atom">Atom being rendered</param>
        public virtual bool HasBeenRendered(Atom.Atom atom) =>
            _lastAtomUpdates?.Contains(atom.UniqueId) ?? false;

        /// <summary>Gets the current updates from the renderers</summary>
        public List<AtomRenderData>? GetRenderUpdates() => _atomUpdates;

        /// <summary>Resets the transformation matrix to the identity matrix and resets the clip bounds to infinity.</summary>
        public virtual void ResetClipping()
        {
            Transform.Reset();
            // Width and height of int.MaxValue act as an unbounded clip, so the first intersection
            // just takes the incoming rectangle.
            _clientClipRect = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
        }

        /// <summary>Gets snapshot of the state of this device context.</summary>
        public AtomDcState GetState()
        {
            // The transform is cloned because SetClientSpace changes it in place; sharing it would
            // corrupt the snapshot.
            return new RubiconAtomDcState
            {
                Transform = Transform.Clone(),
                Size = Size,
                ClipRect = _clientClipRect,
                InvalidateRect = _invalidateRect
            };
        }

        /// <summary>Restore the state of this device context from a prev snapshot. </summary>
        public void SetState(AtomDcState pState)
        {
            // Snapshots from other DC types are ignored, leaving the state as it is.
            if (pState is not RubiconAtomDcState rubiconState)
                return;

            // The snapshot's matrix is adopted directly, so changes made afterwards also change
            // that snapshot; restoring the same snapshot twice then does not give the first state
            // back.
            Transform = rubiconState.Transform;
            Size = rubiconState.Size;
            _clientClipRect = rubiconState.ClipRect;
            _invalidateRect = rubiconState.InvalidateRect;
        }

        /// <summary>Disposes this object</summary>
        public void Dispose()
        {
        }

        /// <summary>Changes the size of the client space</summary>
        public void Resize(Size sz)
        {
            Size = sz;
        }

        /// <summary>A renderer has been updated, add the update</summary>
        public virtual void AddRendererUpdate(AtomRenderData update)
        {
            // Requires StartNewRenderCycle to have run first; otherwise the list is null.
            _atomUpdates!.Add(update);
        }

        /// <summary>
        /// This is used in saving to PNG.  We want to assume IsPrintDc is false generally speaking, but in the case of 
        /// saving to PNG this flag will conincidently make areas visible when they otherwise might not be visible 
        /// due to the soft invalidation logic.
        /// </summary>
        public virtual bool IsPrintDc => false;

        /// <summary> Internal state class </summary>
        private class RubiconAtomDcState : AtomDcState
        {
            public AtomMatrix? Transform { get; set; }
            public Size Size { get; set; }
            public Rectangle ClipRect { get; set; }
            public Rectangle? InvalidateRect { get; set; }
        }
    }
}
