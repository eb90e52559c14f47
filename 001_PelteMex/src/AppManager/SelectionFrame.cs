/*
 * Models a selection rectangle with a frame band around or within it and, for resize styles, small
 * handle rectangles used for hit testing. Set rebuilds all state: it derives inner and outer
 * rectangles from the given rectangle and inside flag, then recomputes capability flags and
 * handles from the frame size and style. HitTest and Contains read those rectangles, and
 * Invalidate repaints the outer area on a display atom. The handle layout and the resize modes in
 * HitTest share one index order: four corners, then top and bottom, then right and left.
 */
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
	public class SelectionFrame
	{
		/// <summary>
		/// Thickness of the frame band in pixels; handles are one pixel smaller.
		/// </summary>
		protected const int	_frameWidth = 7;

		protected Rectangle	_rectOutter;
		protected Rectangle	_rectInner;

		/// <summary>
		/// Sized to _numRects and rebuilt only for resize styles; when a non-resize style is set it
		/// keeps its last contents while _numRects drops to 0.
		/// </summary>
		protected Rectangle[]	_rectResize;

		protected int	_numRects;

		public SelectionFrameStyle	SelectionFrameStyle {get; protected set;}
		public SelectionFrameCaps	SelectionFrameCaps {get; protected set;}
		public bool					Inside {get; protected set;}

		// For convenience in external classes.

		public Rectangle		Rect
		{
			get
			{
				// Either way this is the rectangle last passed to Set: the inner one is shrunk
				// when Inside, and the outer one is grown otherwise.
				return Inside ? _rectOutter : _rectInner;
			}
		}

		public void Set( Rectangle rect )
		{
			Set( SelectionFrameStyle, rect, Inside );
		}

		public void Set( Rectangle rect, bool bInside )
		{
			Set( SelectionFrameStyle, rect, bInside );
		}

		public void Set( SelectionFrameStyle selectionFrameStyle, Rectangle rect )
		{
			// This overload always resets Inside to false.
			Set( selectionFrameStyle, rect, false );
		}

		public void Set( SelectionFrameStyle selectionFrameStyle, Rectangle rect, bool bInside )
		{
			_rectInner = rect;
			_rectOutter = _rectInner;
			Inside = bInside;

			if ( Inside )
			{
				// Inside frames keep the given rectangle as the outer edge, so 100x40 shrinks to
				// an inner 86x26.
				_rectInner.Inflate( - _frameWidth, - _frameWidth );
			}
			else
			{
				// Outside frames grow it by 7 on every side, so 100x40 gets an outer 114x54.
				_rectOutter.Inflate( _frameWidth, _frameWidth );
			}

			Set( selectionFrameStyle );
		}

		public void Set( SelectionFrameStyle selectionFrameStyle )
		{
			SelectionFrameStyle = selectionFrameStyle;
			// Capabilities are rebuilt from scratch on each call.
			SelectionFrameCaps = SelectionFrameCaps.None;

			_numRects = 0;

			// The top and bottom middle handles need an inner width above 14, and the side ones an
			// inner height above 14; a 100x10 rectangle gets six handles.
			if ( _rectInner.Width > 2 * _frameWidth )
			{
				AddCapabilities( SelectionFrameCaps.HasNS );
			}

			if ( _rectInner.Height > 2 * _frameWidth )
			{
				AddCapabilities( SelectionFrameCaps.HasEW );
			}

			if ( IsSelectionStyle )
			{
				AddCapabilities( SelectionFrameCaps.IsSelection );
			}

			if ( IsResizeStyle )
			{
				AddCapabilities( SelectionFrameCaps.IsResize );
			}

			if ( HasCapability( SelectionFrameCaps.IsResize ) )
			{
				// Determine mode to use at this position...

				_numRects = 4;

				if ( HasCapability( SelectionFrameCaps.HasNS ) )
				{
					_numRects += 2;
				}

				if ( HasCapability( SelectionFrameCaps.HasEW ) )
				{
					_numRects += 2;
				}

				int	side = _frameWidth - 1;

				_rectResize = new Rectangle[_numRects];

				// Do 4 corners...

				int	i = 0;

				// Corners sit flush with the outer rectangle's corners; the right and bottom ones
				// start 7 in from the far edge.
				_rectResize[i++] = new Rectangle( _rectOutter.X, _rectOutter.Y, side, side );
				_rectResize[i++] = new Rectangle( _rectOutter.Right - _frameWidth, _rectOutter.Y, side, side );

				_rectResize[i++] = new Rectangle( _rectOutter.X, _rectOutter.Bottom - _frameWidth, side, side );
				_rectResize[i++] = new Rectangle( _rectOutter.Right - _frameWidth, _rectOutter.Bottom - _frameWidth, side, side );

				// Now the sides...

				if ( HasCapability( SelectionFrameCaps.HasNS ) )
				{
					// Middle handles are centred on the outer edge: an outer width of 114 places
					// this one at X + 53.
					_rectResize[i++] = new Rectangle( _rectOutter.X + ( ( _rectOutter.Width - _frameWidth ) / 2 ), _rectOutter.Y, side, side );
					_rectResize[i++] = new Rectangle( _rectOutter.X + ( ( _rectOutter.Width - _frameWidth ) / 2 ), _rectOutter.Bottom - _frameWidth, side, side );
				}

				if ( HasCapability( SelectionFrameCaps.HasEW ) )
				{
					_rectResize[i++] = new Rectangle( _rectOutter.Right - _frameWidth, _rectOutter.Y + ( ( _rectOutter.Height - _frameWidth ) / 2 ), side, side );
					_rectResize[i++] = new Rectangle( _rectOutter.X, _rectOutter.Y + ( ( _rectOutter.Height - _frameWidth ) / 2 ), side, side );
				}
			}
		}

		public SelectionFrame( SelectionFrameStyle selectionFrameStyle, Rectangle rect )
		{
			Set( selectionFrameStyle, rect );
		}

		public SelectionFrame( SelectionFrameStyle selectionFrameStyle, Rectangle rect, bool bInside )
		{
			Set( selectionFrameStyle, rect, bInside );
		}

		public bool IsSelectionStyle
		{
			get
			{
				return ( SelectionFrameStyle == SelectionFrameStyle.FirstSelection ||
					SelectionFrameStyle == SelectionFrameStyle.FirstSelectionResize ||
					SelectionFrameStyle == SelectionFrameStyle.Selection ||
					SelectionFrameStyle == SelectionFrameStyle.SelectionResize );
			}
		}

		public bool IsResizeStyle
		{
			get
			{
				return ( SelectionFrameStyle == SelectionFrameStyle.GhostResize ||
					SelectionFrameStyle == SelectionFrameStyle.FirstSelectionResize ||
					SelectionFrameStyle == SelectionFrameStyle.SelectionResize );
			}
		}

		private bool HasCapability( SelectionFrameCaps capability )
		{
			return ( ( SelectionFrameCaps & capability ) == capability ? true : false );
		}

		private void AddCapabilities( SelectionFrameCaps eCapabilities )
		{
			SelectionFrameCaps |= eCapabilities;
		}

		private void RemoveCapabilities( SelectionFrameCaps eCapabilities )
		{
			SelectionFrameCaps = ( SelectionFrameCaps )( ( byte )SelectionFrameCaps & ~( byte )eCapabilities );
		}

		public void Invalidate( Atom.Atom displayAtom )
		{
			if ( displayAtom == null )
			{
				return;
			}

			displayAtom.Invalidate( _rectOutter );

			if ( _rectResize != null )
			{
				// Handles are invalidated separately only when the first one is wider or taller
				// than the outer rectangle; otherwise only the outer area is invalidated.
				if ( ( _rectResize[0].Width > _rectOutter.Width ) || ( _rectResize[0].Height > _rectOutter.Height ) )
				{
					// Invalidate resize handles...

					foreach ( Rectangle rect in _rectResize )
					{
						displayAtom.Invalidate( rect );
					}
				}
			}
		}

		public bool Contains( Point p )
		{
			return _rectOutter.Contains( p );
		}

		public bool ContainsInner( Point p )
		{
			return _rectInner.Contains( p );
		}

		public bool HitTest( Point p, ref ResizeMode mode )
		{
			// A point in the inner area is a hit with ResizeNone, checked before any handle.
			if ( _rectInner.Contains( p ) )
			{
				mode = ResizeMode.ResizeNone;
				return true;
			}

			if ( _rectOutter.Contains( p ) == false )
			{
				return false;
			}

			if ( HasCapability( SelectionFrameCaps.IsResize ) )
			{
				// Determine mode to use at this position...

				ResizeMode[]	rmPos = new ResizeMode[]{
					ResizeMode.ResizeNW,
					ResizeMode.ResizeNE,
					ResizeMode.ResizeSW,
					ResizeMode.ResizeSE,
					ResizeMode.ResizeN,
					ResizeMode.ResizeS,
					ResizeMode.ResizeE,
					ResizeMode.ResizeW,
				};

				// Without top and bottom handles the side handles occupy indices 4 and 5, so their
				// modes move there.
				if ( HasCapability( SelectionFrameCaps.HasNS ) == false )
				{
					rmPos[4] = ResizeMode.ResizeE;
					rmPos[5] = ResizeMode.ResizeW;
				}

				for ( int i = 0; i < _numRects; i++ )
				{
					if ( _rectResize[i].Contains( p ) )
					{
						mode = rmPos[i];
						return true;
					}
				}
			}

			// A point in the frame band but on no handle still counts as a hit.
			mode = ResizeMode.ResizeNone;
			return true;
		}
	}
}
