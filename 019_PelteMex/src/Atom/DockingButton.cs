/*
 * A triangular system button that docks into one corner of its parent's client area, or of the
 * main window's client area when it has no parent. Setting DockedTo, or a transform change that
 * includes a size change, runs CalcRects, which rebuilds the bounding box and a closed three-point
 * outline whose right angle sits in the chosen corner. ClientRect hands back the quarter of that
 * box lying in the same corner. Copying takes the corner from the source before the base copy
 * runs.
 */
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using System;
using System.Drawing;

namespace PelteMex.Atom
{
	public class DockingButton : FreeformButton
	{
		/// <summary>
		/// Each assignment rebuilds placement and outline through CalcRects, even when the value is
		/// unchanged.
		/// </summary>
		public DockLocation DockedTo { get { return _dockedTo; } set { _dockedTo = value; this.CalcRects(); } }

		public DockingButton(MainWindow mainWindow) : base(mainWindow)
		{
			this.Capabilities = Capability.Selectable | Capability.Modifiable | Capability.Swappable | Capability.SystemButton;
		}

		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);
			// A flag test: any transform whose flags include Size re-runs CalcRects, while moves
			// without a size part keep the current outline.
			if ((type & AtomTransformType.Size) != AtomTransformType.None)
			{
				this.CalcRects();
			}
		}

		public override System.Drawing.Rectangle ClientRect
		{
			get
			{
				// The rectangle is relative to the button's own bounding box; for a 40x30 box,
				// upper-left gives (0,0,20,15) and lower-right gives (20,15,20,15), with integer
				// division dropping odd remainders.
				switch (DockedTo)
				{
					case DockLocation.UpperLeftCorner: return new System.Drawing.Rectangle(0, 0, _boundingBox.Width / 2, _boundingBox.Height / 2);
					case DockLocation.UpperRightCorner: return new System.Drawing.Rectangle(_boundingBox.Width / 2, 0, _boundingBox.Width / 2, _boundingBox.Height / 2);
					case DockLocation.LowerRightCorner: return new System.Drawing.Rectangle(_boundingBox.Width / 2, _boundingBox.Height / 2, _boundingBox.Width / 2, _boundingBox.Height / 2);
					// Every value not matched above, LowerLeftCorner included, lands here.
					default/*LowerLeftCorner*/: return new System.Drawing.Rectangle(0, _boundingBox.Height / 2, _boundingBox.Width / 2, _boundingBox.Height / 2);
				}
			}
		}

		private DockLocation _dockedTo = DockLocation.LowerRightCorner;

		private void CalcRects()
		{
			System.Drawing.Size parentSize;
			// The corner placement is measured against the parent's client size when there is a
			// parent, otherwise against the main window's.
			if (this.Parent != null)
			{
				parentSize = new System.Drawing.Size(this.Parent.ClientRect.Size.Width, this.Parent.ClientRect.Size.Height);
			}
			else
			{
				parentSize = new System.Drawing.Size(this.MainWindow.ClientRect.Size.Width, this.MainWindow.ClientRect.Size.Height);
			}

			// Set the VertexArray to a triangle shape in the specified corner.
			var vertices = new System.Collections.Generic.List<VertexArrayItem>();
			System.Drawing.Point a = new System.Drawing.Point(0, 0);
			System.Drawing.Point b = new System.Drawing.Point(0, 0);
			System.Drawing.Point c = new System.Drawing.Point(0, 0);
			switch (this.DockedTo)
			{
				case DockLocation.UpperLeftCorner:
					this._boundingBox = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
					a = new System.Drawing.Point(0, 0);
					b = new System.Drawing.Point(this.Size.Width, 0);
					c = new System.Drawing.Point(0, this.Size.Height);
					break;
				case DockLocation.UpperRightCorner:
					// With a parent of 800x600 and a button of 50x40, upper-right puts the box at
					// (750,0) and lower-right at (750,560).
					this._boundingBox = new Rectangle(parentSize.Width - this.Size.Width, 0, this.Size.Width, this.Size.Height);
					// Vertex coordinates are local to the button, and point a is always the docked
					// corner, the right angle of the triangle.
					a = new System.Drawing.Point(this.Size.Width, 0);
					b = new System.Drawing.Point(0, 0);
					c = new System.Drawing.Point(this.Size.Width, this.Size.Height);
					break;
				case DockLocation.LowerRightCorner:
					this._boundingBox = new Rectangle(parentSize.Width - this.Size.Width, parentSize.Height - this.Size.Height, this.Size.Width, this.Size.Height);
					a = new System.Drawing.Point(this.Size.Width, this.Size.Height);
					b = new System.Drawing.Point(0, this.Size.Height);
					c = new System.Drawing.Point(this.Size.Width, 0);
					break;
				case DockLocation.LowerLeftCorner:
					this._boundingBox = new Rectangle(0, parentSize.Height - this.Size.Height, this.Size.Width, this.Size.Height);
					a = new System.Drawing.Point(0, this.Size.Height);
					b = new System.Drawing.Point(this.Size.Width, this.Size.Height);
					c = new System.Drawing.Point(0, 0);
					break;
			}
			// The path starts at a, draws to b and c, and returns to a with CloseSubpath so the
			// triangle is closed.
			vertices.Add(new VertexArrayItem(a.X, a.Y, AtomPathPointType.Start));
			vertices.Add(new VertexArrayItem(b.X, b.Y, AtomPathPointType.Line));
			vertices.Add(new VertexArrayItem(c.X, c.Y, AtomPathPointType.Line));
			vertices.Add(new VertexArrayItem(a.X, a.Y, AtomPathPointType.Line | AtomPathPointType.CloseSubpath));
			VertexArray verts = new VertexArray();
			verts.SetArray(vertices);
			verts.Normalize();
			this.SetVerticies(verts);
		}

		private bool _disposed;
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The flag only records that disposal ran; base disposal runs first on every call.
			if (!_disposed)
			{
				_disposed = true;
			}
		}

		protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			DockingButton sourceButton = sourceAtom as DockingButton;
			// A source that is not a DockingButton is ignored entirely, base copy included.
			if (sourceButton == null)
				return;
			// The corner is set before the base copy, so CalcRects runs against this button's size
			// and parent as they stand before that copy.
			this.DockedTo = sourceButton.DockedTo;
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
		}

		/// <summary>
		/// ClientRect's default branch covers LowerLeftCorner rather than a case of its own.
		/// </summary>
		public enum DockLocation
		{
			UpperLeftCorner = 0,
			UpperRightCorner = 1,
			LowerLeftCorner = 2,
			LowerRightCorner = 3
		}
	}
}
