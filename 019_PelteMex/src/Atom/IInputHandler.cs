/*
 * Contract for receiving input: mouse, selection, keyboard, normal and visual drag-and-drop, and
 * system buttons.
 */
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;

namespace PelteMex.Atom
{
	public interface IInputHandler
	{
		void OnMouseDown(MouseEventArgs e);
		void OnMouseMove(MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e);
		void OnMouseDoubleClick(MouseEventArgs e);
		/// <summary>
		/// Each selection carries its type, the selected atom, an id and the mouse arguments.
		/// </summary>
		void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e);

		void OnKeyDown(KeyEventArgs e);
		void OnKeyUp(KeyEventArgs e);
		void OnKeyPress(KeyPressEventArgs e);
		void OnDragEnter(DragEventArgs e);
		void OnDragOver(DragEventArgs e);
		void OnDragDrop(DragEventArgs e);
		/// <summary>
		/// Drag leave takes plain EventArgs, unlike OnVisualDragLeave, which receives
		/// DragEventArgs.
		/// </summary>
		void OnDragLeave(System.EventArgs e);
		/// <summary>
		/// Drags the host draws itself (items dragged in from the page around the board).
		/// </summary>
		void OnVisualDragEnter(DragEventArgs e);
		void OnVisualDragOver(DragEventArgs e);
		void OnVisualDragDrop(DragEventArgs e);
		void OnVisualDragLeave(DragEventArgs e);
		void OnSysButtonDown(SysButton eBtn);
		void OnSysButtonUp(SysButton eBtn);
	}
}
