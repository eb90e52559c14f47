/*
 * Keeps undo history as frames of atom snapshots on a HistoryStack whose base is built with 20.
 * Each atom added to an UndoFrame is copied at that moment. Restore copies every snapshot back
 * onto its atom and redisplays it.
 */
using PelteMex.Atom;
using PelteMex.Core;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.AppManager
{
	public class UndoRedoStack : HistoryStack
	{
		public UndoRedoStack() : base(20) { }
	}

	public class UndoItem : IDisposable
	{
		Atom.Atom _atom;
		Atom.Atom _atomCopy;

		public UndoItem(Atom.Atom atom)
		{
			_atom = atom;
			// The copy is taken when the item is created, so later edits to the atom do not change
			// what undo restores.
			_atomCopy = _atom.NewCopy();
		}

		public void RestorePage(bool bDisplay)
		{
			// Enabled, scale and offset are saved before the copy and applied again after it, so
			// undo brings back content without changing the current view or enabled state.
			bool wasEnabled = _atom.Enabled;
			PointF scale = _atom.Scale;
			Point offset = _atom.Offset;

			_atom.Copy(_atomCopy);
			_atom.SetTransform(offset, scale);
			_atom.Enabled = wasEnabled;

			if (bDisplay)
			{
				_atom.OnActivate(true);
				_atom.Invalidate();
			}
		}

		public void Dispose()
		{
			if (_atomCopy != null)
			{
				_atomCopy.Dispose();
				_atomCopy = null;
			}
		}
	}

	public class UndoFrame : HistoryStackItem
	{
		List<UndoItem> _undoList;

		public UndoFrame(string name)
			: base(name)
		{
			_undoList = new List<UndoItem>();
		}

		public void Add(Atom.Atom atom)
		{
			_undoList.Add(new UndoItem(atom));
		}

		public override void Restore()
		{
			for (int i = 0; i < _undoList.Count; i++)
			{
				_undoList[i].RestorePage(true);
			}
		}

		/// <summary>
		/// Each snapshot is disposed and the list is set to null, so a second Dispose does nothing.
		/// </summary>
		public override void Dispose()
		{
			if (_undoList != null)
			{
				for (int i = 0; i < _undoList.Count; i++)
				{
					_undoList[i].Dispose();
				}
				_undoList.Clear();
				_undoList = null;
			}
		}
	}
}
