using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	// Geometry: the bounding box lives in the parent's client space. A point p of the atom's
	// local space (origin at its top-left) is, in the parent's client space,
	// (rotate(p) + Position) * Scale + Offset + parent.Scroll. The client space is the local
	// space shifted to ClientRect's top-left. For the main window (no parent) the parent space
	// is the screen.
	public abstract partial class Atom
	{
		private PointF _scale = new PointF(1f, 1f);
		private Point _offset;
		private float _rotation;
		private Point _scroll;

		#region Bounding box

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Rectangle BoundingBox
		{
			get => _boundingBox;
			set
			{
				if (_boundingBox == value)
				{
					return;
				}

				Rectangle old = _boundingBox;
				InvalidateInParent(old);
				_boundingBox = value;

				AtomTransformType type = 0;
				if (old.Location != value.Location)
				{
					type |= AtomTransformType.Position;
				}
				if (old.Size != value.Size)
				{
					type |= AtomTransformType.Size;
				}

				OnTransformChanged(type);
				Invalidate();
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Size Size
		{
			get => _boundingBox.Size;
			set => BoundingBox = new Rectangle(_boundingBox.Location, value);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Point Position
		{
			get => _boundingBox.Location;
			set => BoundingBox = new Rectangle(value, _boundingBox.Size);
		}

		/// <summary>The atom's own space: origin at its top-left, its size.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Rectangle LocalRect => new Rectangle(Point.Empty, _boundingBox.Size);

		/// <summary>The area children and content use, in local coordinates.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual Rectangle ClientRect
		{
			get
			{
				Rectangle rect = _propHelper != null ? _propHelper.GetRect(ThemeRect.Client, LocalRect) : LocalRect;
				rect.Inflate(-_clientMargin, -_clientMargin);
				return rect;
			}
		}

		/// <summary>The part of the screen the atom covers; used by occlusion tests.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual Rectangle OcclusionRect => ScreenRect;

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Rectangle ScreenRect
		{
			get
			{
				Rectangle rect = LocalRect;
				LocalToScreen(ref rect);
				return rect;
			}
		}

		public void Resize(int width, int height) => BoundingBox = new Rectangle(_boundingBox.Location, new Size(width, height));

		public void Resize(Rectangle rect) => BoundingBox = rect;

		/// <summary>Moves and sizes the atom as the designer's resize frame asks.</summary>
		public virtual void ResizeBoundingBox(Rectangle rect)
		{
			BoundingBox = rect;
		}

		/// <summary>Sets the box from a script: repaints both areas and lets the atom react to its new size.</summary>
		public void UpdateBoundingBox(Rectangle rect)
		{
			Size oldSize = _boundingBox.Size;
			Invalidate();
			BoundingBox = rect;
			if (oldSize != rect.Size)
			{
				AfterResize();
			}
			else
			{
				AfterMove();
			}
			Invalidate();
		}

		/// <summary>Moves the atom without notifying anyone (atoms placed inside text).</summary>
		public void JustMoveXY(int x, int y)
		{
			_boundingBox.X = x;
			_boundingBox.Y = y;
		}

		/// <summary>
		/// Places the atom relative to its parent's client area: offset is the distance from the
		/// justified edge (from the centre for centred axes).
		/// </summary>
		public void SetPosition(Point offset, HorizontalJust hJust, VerticalJust vJust)
		{
			Rectangle container = _parent != null ? new Rectangle(Point.Empty, _parent.ClientRect.Size) : _mainWindow != null && _mainWindow != this ? _mainWindow.LocalRect : LocalRect;
			Rectangle rect = new Rectangle(Point.Empty, _boundingBox.Size);
			PelteMex.Core.Common.JustifyRect(offset, hJust, vJust, container, ref rect);
			Position = rect.Location;
		}

		#endregion

		#region Transform

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public PointF Scale
		{
			get => _scale;
			set
			{
				if (_scale != value)
				{
					InvalidateInParent(_boundingBox);
					_scale = value;
					OnTransformChanged(AtomTransformType.Scale);
					Invalidate();
				}
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Point Offset
		{
			get => _offset;
			set
			{
				if (_offset != value)
				{
					InvalidateInParent(_boundingBox);
					_offset = value;
					OnTransformChanged(AtomTransformType.Offset);
					Invalidate();
				}
			}
		}

		/// <summary>Clockwise rotation in degrees about the atom's top-left corner.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public float Rotation
		{
			get => _rotation;
			set
			{
				if (_rotation != value)
				{
					_rotation = value;
					OnTransformChanged(AtomTransformType.Rotation);
					Invalidate();
				}
			}
		}

		/// <summary>Shift applied to all children's positions.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Point Scroll
		{
			get => _scroll;
			set
			{
				if (_scroll != value)
				{
					_scroll = value;
					OnTransformChanged(AtomTransformType.Scroll);
					Invalidate();
				}
			}
		}

		/// <summary>Sets offset and scale, and rotation, position and size when given, with one notification.</summary>
		public void SetTransform(Point offset, PointF scale, float? rotation = null, Point? position = null, Size? size = null)
		{
			AtomTransformType type = 0;
			InvalidateInParent(_boundingBox);
			if (_offset != offset)
			{
				_offset = offset;
				type |= AtomTransformType.Offset;
			}
			if (_scale != scale)
			{
				_scale = scale;
				type |= AtomTransformType.Scale;
			}
			if (rotation.HasValue && rotation.Value != _rotation)
			{
				_rotation = rotation.Value;
				type |= AtomTransformType.Rotation;
			}
			if (position.HasValue && position.Value != _boundingBox.Location)
			{
				_boundingBox.Location = position.Value;
				type |= AtomTransformType.Position;
			}
			if (size.HasValue && size.Value != _boundingBox.Size)
			{
				_boundingBox.Size = size.Value;
				type |= AtomTransformType.Size;
			}

			if (type != 0)
			{
				OnTransformChanged(type);
			}
			Invalidate();
		}

		/// <summary>Brings pending layout up to date before positions are read or drawn.</summary>
		public void UpdateTransform()
		{
			_parent?.UpdateTransform();
			if (_layoutChanged && LayoutEnabled)
			{
				UpdateLayout();
			}
		}

		public virtual void OnTransformChanged(AtomTransformType type)
		{
			if (type == 0)
			{
				return;
			}

			_parent?.OnChildTransformChanged(this, type);
		}

		public virtual void OnChildTransformChanged(Atom child, AtomTransformType type)
		{
		}

		/// <summary>Local space to the parent's client space.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtomMatrix LocalMatrix
		{
			get
			{
				AtomMatrix matrix = new AtomMatrix();
				if (_rotation != 0f)
				{
					matrix.Rotate(_rotation, AtomMatrixOrder.Append);
				}
				matrix.Translate(_boundingBox.X, _boundingBox.Y, AtomMatrixOrder.Append);
				matrix.Scale(_scale.X, _scale.Y, AtomMatrixOrder.Append);
				Point scroll = _parent != null ? _parent.Scroll : Point.Empty;
				matrix.Translate(_offset.X + scroll.X, _offset.Y + scroll.Y, AtomMatrixOrder.Append);
				return matrix;
			}
		}

		/// <summary>Client space to the parent's client space.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtomMatrix LocalClientMatrix
		{
			get
			{
				Rectangle client = ClientRect;
				AtomMatrix matrix = LocalMatrix;
				matrix.Translate(client.X, client.Y, AtomMatrixOrder.Prepend);
				return matrix;
			}
		}

		/// <summary>Local space to the screen.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtomMatrix ScreenMatrix
		{
			get
			{
				AtomMatrix matrix = LocalMatrix;
				if (_parent != null)
				{
					matrix.Multiply(_parent.ScreenClientMatrix, AtomMatrixOrder.Append);
				}
				return matrix;
			}
		}

		/// <summary>Client space to the screen.</summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public AtomMatrix ScreenClientMatrix
		{
			get
			{
				Rectangle client = ClientRect;
				AtomMatrix matrix = ScreenMatrix;
				matrix.Translate(client.X, client.Y, AtomMatrixOrder.Prepend);
				return matrix;
			}
		}

		/// <summary>
		/// Integer oversampling factors for bitmaps drawn at this atom's screen scale, at least 1.
		/// </summary>
		public void GetOptimalImageScale(out int xScale, out int yScale, bool read)
		{
			float[] elements = ScreenMatrix.Elements;
			float scaleX = (float)Math.Sqrt((elements[0] * elements[0]) + (elements[1] * elements[1]));
			float scaleY = (float)Math.Sqrt((elements[2] * elements[2]) + (elements[3] * elements[3]));
			GetOptimalImageScale(scaleX, scaleY, out xScale, out yScale, read);
		}

		/// <summary>
		/// Rounds screen scale factors to whole oversampling factors of at least 1; read rounds
		/// up, so that the bitmap is never drawn enlarged.
		/// </summary>
		public static void GetOptimalImageScale(float scaleX, float scaleY, out int xScale, out int yScale, bool read)
		{
			xScale = Math.Max(1, read ? (int)Math.Ceiling(scaleX - 0.01f) : (int)Math.Round(scaleX));
			yScale = Math.Max(1, read ? (int)Math.Ceiling(scaleY - 0.01f) : (int)Math.Round(scaleY));
		}

		#endregion

		#region Coordinate mapping

		public Point LocalToClient(Point p)
		{
			Rectangle client = ClientRect;
			return new Point(p.X - client.X, p.Y - client.Y);
		}

		public Point ClientToLocal(Point p)
		{
			Rectangle client = ClientRect;
			return new Point(p.X + client.X, p.Y + client.Y);
		}

		public void LocalToScreen(ref Point p) => ScreenMatrix.TransformPoint(ref p);

		public void LocalToScreen(ref Rectangle rect) => rect = ScreenMatrix.TransformRect(rect);

		public void ScreenToLocal(ref Point p) => Inverse(ScreenMatrix).TransformPoint(ref p);

		public void ScreenToLocal(ref Rectangle rect) => rect = Inverse(ScreenMatrix).TransformRect(rect);

		public void ClientToScreen(ref Point p) => ScreenClientMatrix.TransformPoint(ref p);

		public void ClientToScreen(ref Rectangle rect) => rect = ScreenClientMatrix.TransformRect(rect);

		public void ScreenToClient(ref Point p) => Inverse(ScreenClientMatrix).TransformPoint(ref p);

		public void ScreenToClient(ref Rectangle rect) => rect = Inverse(ScreenClientMatrix).TransformRect(rect);

		/// <summary>This atom's client space to its parent's client space.</summary>
		public void ClientToParent(ref Rectangle rect) => rect = LocalClientMatrix.TransformRect(rect);


		/// <summary>The parent's client space to this atom's local space.</summary>
		public Point ParentToLocal(Point p)
		{
			Inverse(LocalMatrix).TransformPoint(ref p);
			return p;
		}

		public bool ContainsParentPoint(Point p) => ContainsLocalPoint(ParentToLocal(p));

		public bool ContainsScreenPoint(Point p)
		{
			ScreenToLocal(ref p);
			return ContainsLocalPoint(p);
		}

		public virtual bool ContainsLocalPoint(Point point) => LocalRect.Contains(point);

		public virtual bool IntersectsWithScreenRect(Rectangle rect) => ScreenRect.IntersectsWith(rect);

		/// <summary>
		/// Maps a point between two atoms' spaces; a null atom is the screen. fromClient and
		/// toClient pick the client space instead of the local space.
		/// </summary>
		public static void MapPoint(Atom fromAtom, bool fromClient, Atom toAtom, bool toClient, ref Point p)
		{
			if (fromAtom != null)
			{
				(fromClient ? fromAtom.ScreenClientMatrix : fromAtom.ScreenMatrix).TransformPoint(ref p);
			}
			if (toAtom != null)
			{
				Inverse(toClient ? toAtom.ScreenClientMatrix : toAtom.ScreenMatrix).TransformPoint(ref p);
			}
		}

		public static void MapRect(Atom fromAtom, bool fromClient, Atom toAtom, bool toClient, ref Rectangle rect)
		{
			if (fromAtom != null)
			{
				rect = (fromClient ? fromAtom.ScreenClientMatrix : fromAtom.ScreenMatrix).TransformRect(rect);
			}
			if (toAtom != null)
			{
				rect = Inverse(toClient ? toAtom.ScreenClientMatrix : toAtom.ScreenMatrix).TransformRect(rect);
			}
		}

		private static AtomMatrix Inverse(AtomMatrix matrix)
		{
			matrix.Invert();
			return matrix;
		}

		#endregion

		#region Hit testing

		/// <summary>Hit test with a point in the parent's client space (the screen for the main window).</summary>
		public Atom HitTest(Point p, Capability eCapabilities, HitTestContext context)
		{
			Point local = Point.Empty;
			return HitTest(p, ref local, eCapabilities, context, null);
		}

		public Atom HitTest(Point p, ref Point localPoint, Capability eCapabilities, HitTestContext context)
		{
			return HitTest(p, ref localPoint, eCapabilities, context, null);
		}

		/// <summary>
		/// The topmost atom at p (in the parent's client space) that has one of the capabilities
		/// asked for (any when only flags are given) and passes the callback; children are tried
		/// before their container. localPoint receives p in the found atom's local space. The
		/// HitTest* flags allow hidden, disabled and locked atoms, skip the atom itself or limit
		/// children to the client area.
		/// </summary>
		public virtual Atom HitTest(Point p, ref Point localPoint, Capability eCapabilities, HitTestContext context, AtomCallbackDelegate callback)
		{
			if (!IsHitTestable(eCapabilities))
			{
				return null;
			}

			Point local = ParentToLocal(p);
			if (!ContainsLocalPoint(local))
			{
				return null;
			}

			if (HasHitTestChildren && this is AtomOpen open &&
				((eCapabilities & Capability.HitTestClientRect) == 0 || ClientRect.Contains(local)))
			{
				Point client = LocalToClient(local);
				var children = open.HitTestChildren;
				for (int i = children.Count - 1; i >= 0; i--)
				{
					Atom hit = children[i].HitTest(client, ref localPoint, eCapabilities & ~Capability.HitTestIgnoreSelf, context, callback);
					if (hit != null)
					{
						return hit;
					}
				}
			}

			if ((eCapabilities & Capability.HitTestIgnoreSelf) != 0 || !MatchesCapabilities(eCapabilities))
			{
				return null;
			}

			if (callback != null && !callback(this))
			{
				return null;
			}

			localPoint = local;
			return this;
		}

		/// <summary>
		/// Counts the atoms under this one whose screen rect lies in rect (crossing: touches it)
		/// and that have the capabilities and pass the callback.
		/// </summary>
		public int HitTest(Rectangle rect, Capability eCapabilities, bool crossing, AtomCallbackDelegate callback)
		{
			int count = 0;
			if (this is AtomOpen open)
			{
				foreach (Atom child in open.HitTestChildren)
				{
					count += child.HitTestRect(rect, eCapabilities, crossing, callback);
				}
			}
			return count;
		}

		private int HitTestRect(Rectangle rect, Capability eCapabilities, bool crossing, AtomCallbackDelegate callback)
		{
			if (!IsHitTestable(eCapabilities))
			{
				return 0;
			}

			int count = 0;
			bool inside = crossing ? IntersectsWithScreenRect(rect) : rect.Contains(ScreenRect);
			if (inside && MatchesCapabilities(eCapabilities) && (callback == null || callback(this)))
			{
				count++;
			}

			if (this is AtomOpen open && (crossing ? IntersectsWithScreenRect(rect) : true))
			{
				foreach (Atom child in open.HitTestChildren)
				{
					count += child.HitTestRect(rect, eCapabilities, crossing, callback);
				}
			}
			return count;
		}

		/// <summary>
		/// Use-mode hit test: the topmost atom at p that can be selected; an atom that is hit but
		/// has nothing to run is reported as unexecutableAtom.
		/// </summary>
		public Atom SelectionHitTest(Point p, ref Point localPoint, HitTestContext context, out Atom unexecutableAtom)
		{
			Atom hit = HitTest(p, ref localPoint, Capability.None, context, atom =>
				(atom.EffectiveCapabilities & (Capability.Selectable | Capability.Focusable)) != 0 ||
				atom.DragType != MovableObjectType.None);
			unexecutableAtom = (hit != null && (hit.EffectiveCapabilities & Capability.Selectable) != 0 && !hit.CanExecute()) ? hit : null;
			return hit;
		}

		/// <summary>The scan group (a container that scans its children) at the screen point p.</summary>
		public Atom ScanGroupHitTest(Point p)
		{
			return HitTest(p, Capability.HitTestAllowLocked, HitTestContext.Unspecified, atom => atom != this && atom.IsScanGroup());
		}

		public Atom HitTest(Point p, Capability eCapabilities, HitTestContext context, AtomCallbackDelegate callback)
		{
			Point local = Point.Empty;
			return HitTest(p, ref local, eCapabilities, context, callback);
		}

		private bool IsHitTestable(Capability eCapabilities)
		{
			if ((!_visible || (_hidden && Mode != ApplicationMode.Design)) && (eCapabilities & Capability.HitTestAllowHidden) == 0)
			{
				return false;
			}
			if (!_enabled && (eCapabilities & Capability.HitTestAllowDisabled) == 0 && Mode != ApplicationMode.Design)
			{
				return false;
			}
			return true;
		}

		private bool MatchesCapabilities(Capability eCapabilities)
		{
			Capability wanted = eCapabilities & ~Capability.HitTestAllFlags;
			if (wanted != Capability.None && (EffectiveCapabilities & wanted) == 0)
			{
				return false;
			}
			if (_locked && Mode == ApplicationMode.Design && (eCapabilities & Capability.HitTestAllowLocked) == 0 && wanted != Capability.None)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Rectangle helpers

		/// <summary>
		/// Keeps rect inside container: a rect larger than the container is shrunk to fit, and
		/// then moved in.
		/// </summary>
		public static void ValidateBoundingBox(ref Rectangle rect, Rectangle container)
		{
			if (rect.Width > container.Width)
			{
				rect.Width = Math.Max(0, container.Width);
			}
			if (rect.Height > container.Height)
			{
				rect.Height = Math.Max(0, container.Height);
			}
			ValidateRect(ref rect, container);
		}

		/// <summary>
		/// As the two-argument form, but a rect that must shrink keeps the aspect ratio of size.
		/// </summary>
		public static void ValidateBoundingBox(ref Rectangle rect, Rectangle container, SizeF size)
		{
			if ((rect.Width > container.Width || rect.Height > container.Height) && size.Width > 0 && size.Height > 0)
			{
				float scale = Math.Min(container.Width / size.Width, container.Height / size.Height);
				rect.Width = (int)(size.Width * scale);
				rect.Height = (int)(size.Height * scale);
			}
			ValidateBoundingBox(ref rect, container);
		}

		/// <summary>ValidateBoundingBox for a rectangle with fractional coordinates.</summary>
		public static void ValidateBoundingBox(ref RectangleF rect, Rectangle container)
		{
			ValidateBoundingBox(ref rect, container, SizeF.Empty);
		}

		public static void ValidateBoundingBox(ref RectangleF rect, Rectangle container, SizeF size)
		{
			if ((rect.Width > container.Width || rect.Height > container.Height) && size.Width > 0 && size.Height > 0)
			{
				float scale = Math.Min(container.Width / size.Width, container.Height / size.Height);
				rect.Width = size.Width * scale;
				rect.Height = size.Height * scale;
			}
			rect.Width = Math.Min(rect.Width, Math.Max(0, container.Width));
			rect.Height = Math.Min(rect.Height, Math.Max(0, container.Height));
			if (rect.Right > container.Right)
			{
				rect.X = container.Right - rect.Width;
			}
			if (rect.X < container.X)
			{
				rect.X = container.X;
			}
			if (rect.Bottom > container.Bottom)
			{
				rect.Y = container.Bottom - rect.Height;
			}
			if (rect.Y < container.Y)
			{
				rect.Y = container.Y;
			}
		}

		/// <summary>Moves rect so that it lies inside container where it can, keeping its size.</summary>
		public static void ValidateRect(ref Rectangle rect, Rectangle container)
		{
			if (rect.Right > container.Right)
			{
				rect.X = container.Right - rect.Width;
			}
			if (rect.X < container.X)
			{
				rect.X = container.X;
			}
			if (rect.Bottom > container.Bottom)
			{
				rect.Y = container.Bottom - rect.Height;
			}
			if (rect.Y < container.Y)
			{
				rect.Y = container.Y;
			}
		}

		/// <summary>Resizes with this atom's minimum size.</summary>
		public void ResizeRect(Rectangle origRect, ref Rectangle rect, ref Point offset, ResizeMode mode, bool keepAspect)
		{
			ResizeRect(origRect, ref rect, ref offset, mode, keepAspect, _minimumSize);
		}

		/// <summary>
		/// Moves the edges of origRect that the resize handle mode drags by offset, keeping at
		/// least minimumSize on each side; keepAspect keeps origRect's proportions on corner
		/// handles. offset is reduced to what was applied.
		/// </summary>
		public static void ResizeRect(Rectangle origRect, ref Rectangle rect, ref Point offset, ResizeMode mode, bool keepAspect, int minimumSize)
		{
			int left = origRect.Left, top = origRect.Top, right = origRect.Right, bottom = origRect.Bottom;
			bool moveLeft = mode == ResizeMode.ResizeNW || mode == ResizeMode.ResizeW || mode == ResizeMode.ResizeSW;
			bool moveRight = mode == ResizeMode.ResizeNE || mode == ResizeMode.ResizeE || mode == ResizeMode.ResizeSE;
			bool moveTop = mode == ResizeMode.ResizeNW || mode == ResizeMode.ResizeN || mode == ResizeMode.ResizeNE;
			bool moveBottom = mode == ResizeMode.ResizeSW || mode == ResizeMode.ResizeS || mode == ResizeMode.ResizeSE;

			if (mode == ResizeMode.ResizeNone)
			{
				rect = origRect;
				offset = Point.Empty;
				return;
			}

			int dx = offset.X, dy = offset.Y;
			if (moveLeft)
			{
				dx = Math.Min(dx, origRect.Width - minimumSize);
				left += dx;
			}
			else if (moveRight)
			{
				dx = Math.Max(dx, minimumSize - origRect.Width);
				right += dx;
			}
			else
			{
				dx = 0;
			}

			if (moveTop)
			{
				dy = Math.Min(dy, origRect.Height - minimumSize);
				top += dy;
			}
			else if (moveBottom)
			{
				dy = Math.Max(dy, minimumSize - origRect.Height);
				bottom += dy;
			}
			else
			{
				dy = 0;
			}

			if (keepAspect && (moveLeft || moveRight) && (moveTop || moveBottom) && origRect.Width > 0 && origRect.Height > 0)
			{
				// The larger relative change wins and the other side follows it.
				float sx = (float)(right - left) / origRect.Width;
				float sy = (float)(bottom - top) / origRect.Height;
				float s = Math.Max(sx, sy);
				int width = Math.Max(minimumSize, (int)(origRect.Width * s + 0.5f));
				int height = Math.Max(minimumSize, (int)(origRect.Height * s + 0.5f));
				if (moveLeft)
				{
					left = right - width;
				}
				else
				{
					right = left + width;
				}
				if (moveTop)
				{
					top = bottom - height;
				}
				else
				{
					bottom = top + height;
				}
				dx = moveLeft ? left - origRect.Left : right - origRect.Right;
				dy = moveTop ? top - origRect.Top : bottom - origRect.Bottom;
			}

			offset = new Point(dx, dy);
			rect = Rectangle.FromLTRB(left, top, right, bottom);
		}

		#endregion
	}
}
