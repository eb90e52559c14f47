using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
	/// <summary>
	/// Replacement for System.Drawing.Rectangle to avoid any external dependencies.
	/// </summary>
	public struct AtomRect
	{
		/// <summary>
		/// Construct a rectangle
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public AtomRect(int x, int y, int width, int height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
		/// <summary>
		/// Construct a rectangle from a Rectangle
		/// </summary>
		public AtomRect(Rectangle rect)
		{
			this.X = rect.X;
			this.Y = rect.Y;
			this.Width = rect.Width;
			this.Height = rect.Height;
		}

		/// <summary>
		/// Construct a rectangle from a Rectangle
		/// </summary>
		public AtomRect(in Rectangle rect)
		{
			// This has the same effect as the by-value constructor. It is the one the implicit
			// conversion picks.
			this.X = rect.X;
			this.Y = rect.Y;
			this.Width = rect.Width;
			this.Height = rect.Height;
		}

		/// <summary>
		/// Gets or sets the x-coordinate of the upper-left corner of the rectangular region defined by this object.
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Gets or sets the y-coordinate of the upper-left corner of the rectangular region defined by this object.
		/// </summary>
		public int Y { get; set; }

		/// <summary>
		/// Gets or sets the width of the rectangular region defined by this object.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the height of the rectangular region defined by this object.
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Create an AtomRect from a Rectangle
		/// </summary>
		/// <param name="rect"></param>
		public static implicit operator AtomRect(Rectangle rect)
		{
			return new AtomRect(in rect);
		}

		/// <summary>
		/// Create a Rectangle from an AtomRect
		/// </summary>
		/// <param name="rect"></param>
		public static implicit operator Rectangle(AtomRect rect)
		{
			return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
		}


		/// <summary>
		/// Represents a <see cref="Rectangle"/> structure with its properties left uninitialized.
		/// </summary>
		public static readonly AtomRect Empty = new AtomRect(Rectangle.Empty);
	}
}
