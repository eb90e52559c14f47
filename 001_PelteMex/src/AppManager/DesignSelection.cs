/*
 * Ties selection frames to atoms in the designer. DesignSelection builds its frame from the atom's
 * screen rectangle, drawing it inside when the atom can accept children. Update re-reads that
 * rectangle after the atom moves and invalidates the area on a display atom. DesignSelectionList
 * keeps the selections in order, finds them by atom and forwards updates, invalidation and hit
 * tests to each one.
 */
using System.Drawing;
using System.Collections.Generic;

using PelteMex.Atom;

namespace PelteMex.AppManager
{
	public class DesignSelection : SelectionFrame
	{
		protected Atom.Atom	_atom;

		/// <summary>
		/// A null atom yields an empty rectangle and an outside frame.
		/// </summary>
		public DesignSelection( SelectionFrameStyle selectionFrameStyle, Atom.Atom atom ) : base( selectionFrameStyle, atom?.ScreenRect ?? Rectangle.Empty, atom != null && atom.HasCapability( Capability.AcceptChildren ) )
		{
			_atom = atom;
		}

		public Atom.Atom Atom
		{
			get
			{
				return _atom;
			}
		}

		public void Update( Atom.Atom displayAtom )
		{
			Update( displayAtom, SelectionFrameStyle );
		}

		public void Update( Atom.Atom displayAtom, SelectionFrameStyle selectionFrameStyle )
		{
			// Rebuilds from the atom's current screen rectangle, then invalidates the new frame
			// area on displayAtom.
			base.Set( selectionFrameStyle, _atom == null ? new Rectangle() : _atom.ScreenRect, _atom != null && _atom.HasCapability( Capability.AcceptChildren ) );

			Invalidate( displayAtom );
		}

		public void Set( Atom.Atom atom )
		{
			Set( SelectionFrameStyle, atom, atom != null && atom.HasCapability( Capability.AcceptChildren ) );
		}

		public void Set( SelectionFrameStyle selectionFrameStyle, Atom.Atom atom, bool inside )
		{
			_atom = atom;

			base.Set( selectionFrameStyle, atom == null ? new Rectangle() : atom.ScreenRect, inside );
		}
	}

	public class DesignSelectionList : List<DesignSelection>
	{
		/// <summary>
		/// Hides List.Add: a null atom adds nothing and returns null, and duplicates are not
		/// checked.
		/// </summary>
		public new DesignSelection Add( SelectionFrameStyle style, Atom.Atom atom )
		{
			if ( atom == null )
			{
				return null;
			}

			base.Add( new DesignSelection( style, atom ) );
			return base[Count - 1];
		}

		public bool Remove( Atom.Atom atom )
		{
			// With duplicates, only the first match is removed.
			DesignSelection	select = Find( atom );

			if ( select == null )
			{
				return false;
			}

			return base.Remove( select );
		}

		public void Show( Atom.Atom displayAtom, bool show )
		{
			Invalidate( displayAtom );
		}

		public bool Contains( Atom.Atom atom )
		{
			return ( Find( atom ) != null );
		}

		public DesignSelection Find( Atom.Atom atom )
		{
			for ( int i = 0; i < Count; i++ )
			{
				DesignSelection	select = this[i];

				// Matches by == on the atom and returns the first hit in list order.
				if ( select.Atom == atom )
				{
					return select;
				}
			}

			return null;
		}

		public DesignSelection HitTest( Point p, ref ResizeMode mode )
		{
			// Top most first...

			for ( int i = 0; i < Count; i++ )
			{
				DesignSelection	select = this[i];

				if ( select.HitTest( p, ref mode ) )
				{
					return select;
				}
			}

			return null;
		}

		public void Update( Atom.Atom displayAtom )
		{
			for ( int i = 0; i < Count; i++ )
			{
				this[i].Update( displayAtom );
			}
		}

		public void Invalidate( Atom.Atom displayAtom )
		{
			for ( int i = 0; i < Count; i++ )
			{
				this[i].Invalidate( displayAtom );
			}
		}

		public Atom.Atom[] ToAtomArray()
		{
			// Atoms come out in list order.
			Atom.Atom[]	atoms = new Atom.Atom[Count];

			for ( int i = 0; i < Count; i++ )
			{
				atoms[i] = this[i].Atom;
			}

			return atoms;
		}
	}
}
