/*
 * Carries a mouse event's button, click count, position and wheel delta. All of them are fixed at
 * construction.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
	public class MouseEventArgs : EventArgs
	{
		public MouseEventArgs(MouseButtons button, int clicks, int x, int y,  int delta) 
		{ 
			Button = button;
			Clicks = clicks;
			X = x;
			Y = y;
			Delta = delta;
		}

		public MouseButtons Button { get; }
		public int Clicks { get; }
		public int X { get; }
		public int Y { get; }
		public int Delta { get; }
		
		/// <summary>
		/// Builds a new Point from X and Y on every read.
		/// </summary>
		public System.Drawing.Point Location => new(X, Y);
	}
}
