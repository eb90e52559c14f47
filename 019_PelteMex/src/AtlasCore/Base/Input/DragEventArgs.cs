/*
 * Carries the data of a drag-and-drop event. Everything is fixed at construction except Effect,
 * which a handler sets to report the drop effect it chose.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;

namespace PelteMex.AtlasCore.Base.Input
{
	public class DragEventArgs : EventArgs
	{
		public DragEventArgs(IDataObjectHelper data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect)
		{
			Data = data;
			KeyState = keyState;
			X = x;
			Y = y;
			AllowedEffect = allowedEffect;
			Effect = effect;
		}

		public IDataObjectHelper Data { get; }
        public int KeyState { get; }
        public int X { get; }
        public int Y { get; }
        public DragDropEffects AllowedEffect { get; }
        /// <summary>
        /// The one settable member; the event's sender can read it after the handlers run.
        /// </summary>
        public DragDropEffects Effect { get; set; }
	}
}
