/*
 * Aligns the selected atoms of a DesignMode owner, either snapping them to the designer grid or
 * lining them up on a shared edge or centre. Execute picks the path from the alignment type and
 * the selection count: grid types go to AlignToGrid, a single atom is placed within its parent's
 * client area by AlignSingle, and several atoms are aligned to their combined screen extents by
 * AlignMultiple. Each path writes new BoundingBox values. Only when a path reports a change does
 * Execute refresh the selections, clear the coordinate text and mark the selections dirty.
 */
using System.Drawing;

namespace PelteMex.AppManager
{
	public class AlignmentOp : Op
	{
		/// <summary>
		/// Fixed at construction; Name and every branch in the alignment methods read it.
		/// </summary>
		protected AlignmentType	_type;

		public AlignmentOp( DesignMode owner, AlignmentType type ) : base( owner )
		{
			_type = type;
		}

		public override string Name
		{
			get
			{
				return "Align " + _type.ToString();
			}
		}

		public override OpResult Execute()
		{
			if ( _owner == null )
			{
				return OpResult.Cancel;
			}

			int		length = _owner.SelectionList.Count;
			bool	didSomething = false;

			// Grid types are checked before the count, so they run even on an empty selection, and
			// because AlignToGrid returns true they report Complete.
			if ( _type == AlignmentType.Grid )
			{
				didSomething = AlignToGrid( doPos: true, doSize: false );
			}
			else if ( _type == AlignmentType.GridSize )
			{
				didSomething = AlignToGrid( doPos: false, doSize: true );
			}
			else if ( _type == AlignmentType.GridSizeAndPos )
			{
				didSomething = AlignToGrid( doPos: true, doSize: true );
			}
			else if ( length == 0 )
			{
				return OpResult.Cancel;
			}
			else if ( length == 1 )
			{
				// A lone atom has no peers to align against, so it is aligned to its parent's
				// client area instead.
				didSomething = AlignSingle();
			}
			else
			{
				didSomething = AlignMultiple();
			}

			// Refresh happens only after a change; a cancelled alignment leaves the selection
			// frames and coordinate text untouched.
			if ( didSomething == true )
			{
				_owner.SelectionsUpdate();
				_owner.SetCoordinateText(null);
				_owner.MakeSelectionsDirty();
			}

			return didSomething ? OpResult.Complete : OpResult.Cancel;
		}

		protected bool AlignSingle()
		{
			// Works in parent client coordinates: BoundingBox is written back directly, and 0
			// means the parent's left or top edge.
			Atom.Atom	atom = _owner.SelectionList[0].Atom;

			// A parentless atom has no container to align to, so the op cancels.
			if ( atom.Parent == null )
			{
				return false;
			}

			Rectangle	rectAlign = atom.BoundingBox;

			if ( _type == AlignmentType.Left )
			{
				rectAlign.X = 0;
			}
			else if ( _type == AlignmentType.Right )
			{
				rectAlign.X = atom.Parent.ClientRect.Width - rectAlign.Width;
			}
			else if ( _type == AlignmentType.HCenter )
			{
				// Example: parent width 200 and atom width 50 give X = 75.
				rectAlign.X = ( atom.Parent.ClientRect.Width - rectAlign.Width ) / 2;
			}
			else if ( _type == AlignmentType.Top )
			{
				rectAlign.Y = 0;
			}
			else if ( _type == AlignmentType.Bottom )
			{
				rectAlign.Y = atom.Parent.ClientRect.Height - rectAlign.Height;
			}
			else if ( _type == AlignmentType.VCenter )
			{
				rectAlign.Y = ( atom.Parent.ClientRect.Height - rectAlign.Height ) / 2;
			}
			else if ( _type == AlignmentType.Center )
			{
				rectAlign.X = ( atom.Parent.ClientRect.Width - rectAlign.Width ) / 2;
				rectAlign.Y = ( atom.Parent.ClientRect.Height - rectAlign.Height ) / 2;
			}

			// Returns true for any type, including one not matched above, in which case the box is
			// written back unchanged.
			atom.BoundingBox = rectAlign;

			return true;
		}

		protected bool AlignMultiple()
		{
			// First, find the extents of all atoms...

			int	left = int.MaxValue;
			int	right = int.MinValue;
			int	top = int.MaxValue;
			int	bottom = int.MinValue;

			// Extents are taken in screen coordinates so atoms with different parents can be
			// compared; atoms without a parent still count toward them.
			for ( int i = 0; i < _owner.SelectionList.Count; i++ )
			{
				Rectangle	rect = _owner.SelectionList[i].Atom.ScreenRect;

				if ( rect.X < left )
				{
					left = rect.X;
				}

				if ( rect.Right > right )
				{
					right = rect.Right;
				}

				if ( rect.Y < top )
				{
					top = rect.Y;
				}

				if ( rect.Bottom > bottom )
				{
					bottom = rect.Bottom;
				}
			}

			// Set up alignment coordinates...

			int	xAlign = 0;
			int	yAlign = 0;

			// For the vertical types the target is kept in xAlign and applied to Y in the loop
			// below; yAlign is used only by Center.
			if ( _type == AlignmentType.Left )
			{
				xAlign = left;
			}
			else if ( _type == AlignmentType.Right )
			{
				xAlign = right;
			}
			else if ( _type == AlignmentType.HCenter )
			{
				// Example: extents 10..110 give xAlign 60, and an atom 40 wide then gets X = 60 -
				// 20 = 40.
				xAlign = ( left + right ) / 2;
			}
			else if ( _type == AlignmentType.Top )
			{
				xAlign = top;
			}
			else if ( _type == AlignmentType.Bottom )
			{
				xAlign = bottom;
			}
			else if ( _type == AlignmentType.VCenter )
			{
				xAlign = ( top + bottom ) / 2;
			}
			else if ( _type == AlignmentType.Center )
			{
				xAlign = ( left + right ) / 2;
				yAlign = ( top + bottom ) / 2;
			}

			// Now that we know everything, align each item...

			for ( int i = 0; i < _owner.SelectionList.Count; i++ )
			{
				Atom.Atom	atom = _owner.SelectionList[i].Atom;

				// Parentless atoms are skipped, since there is no client space to convert into.
				if ( atom.Parent != null )
				{
					// Get the item's rectangle in screen coords...

					Rectangle	rect = atom.ScreenRect;
					Rectangle	rectContainer = atom.Parent.ClientRect;

					// Now move it to it's proper client alignment...

					if ( _type == AlignmentType.Left )
					{
						rect.X = xAlign;
					}
					else if ( _type == AlignmentType.Right )
					{
						rect.X = xAlign - rect.Width;
					}
					else if ( _type == AlignmentType.HCenter )
					{
						rect.X = xAlign - ( rect.Width / 2 );
					}
					else if ( _type == AlignmentType.Top )
					{
						rect.Y = xAlign;
					}
					else if ( _type == AlignmentType.Bottom )
					{
						rect.Y = xAlign - rect.Height;
					}
					else if ( _type == AlignmentType.VCenter )
					{
						rect.Y = xAlign - ( rect.Height / 2 );
					}
					else if ( _type == AlignmentType.Center )
					{
						rect.X = xAlign - ( rect.Width / 2 );
						rect.Y = yAlign - ( rect.Height / 2 );
					}

					// Convert to relative, and be sure all is okay...

					atom.Parent.ScreenToClient( ref rect );
					// The screen result is converted to parent client coordinates, then passed by
					// reference with the parent's client rectangle so ValidateBoundingBox can
					// adjust it before it is stored.
					Atom.Atom.ValidateBoundingBox( ref rect, rectContainer );

					// Now put it into the atom...

					atom.BoundingBox = rect;
				}
			}

			// Reports a change even if every atom was skipped.
			return true;
		}

		protected bool AlignToGrid( bool doPos, bool doSize )
		{
			// Determine pad...

			int	gridSize = _owner.DesignMngr.GridSize;

			// Half a cell is added before integer division so values round to the nearest grid
			// line: with grid 10, X 14 snaps to 10 and X 15 to 20.
			int	pad = gridSize / 2;

			// Align all selected atoms to the current layout mode grid...

			for ( int i = 0; i < _owner.SelectionList.Count; i++ )
			{
				Atom.Atom	atom = _owner.SelectionList[i].Atom;

				// Get atoms rect...

				Rectangle	rectAtom = atom.ScreenRect;
				Rectangle	rectBox = atom.BoundingBox;

				if ( doPos )
				{
					// Align X,Y to grid...

					int	xGrid = ( ( rectAtom.X + pad ) / gridSize ) * gridSize;
					int	yGrid = ( ( rectAtom.Y + pad ) / gridSize ) * gridSize;

					// The snap is computed on the screen rectangle but applied as an offset to the
					// client-relative BoundingBox, which moves the atom by the same amount.
					int	xAdd = xGrid - rectAtom.X;
					int	yAdd = yGrid - rectAtom.Y;

					rectBox.X += xAdd;
					rectBox.Y += yAdd;
				}

				if ( doSize )
				{
					// Align width, height to grid...

					rectBox.Width = ( ( rectAtom.Width + pad ) / gridSize ) * gridSize;
					rectBox.Height = ( ( rectAtom.Height + pad ) / gridSize ) * gridSize;
				}

				atom.BoundingBox = rectBox;
			}

			return true;
		}
	}
}
