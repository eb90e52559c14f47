using System;
using System.Drawing;
using System.Security.Principal;

namespace PelteMex.Core
{
	public class Common
	{
		public static bool ImplementsInterface(Type classToCheck, Type interfaceToCompare)
		{
			// Non-public types always return false, even when they implement the interface.
			if (classToCheck.IsPublic)
			{
				Type[] interfaces = classToCheck.GetInterfaces();
				for (int i = 0; i < interfaces.Length; i++)
				{
					if (interfaceToCompare.Equals(interfaces[i]))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Concatenate any number of arrays to return a single array starting from the first array in the params list.
		/// </summary>
		public static Array ConcatenateArrays(params Array[] arrays)
		{
			if (arrays == null)
				return null;
			if (arrays.Length == 0)
				return null;

			// Get the element type from the first array, then make sure all other arrays are or that type.
			Type et = arrays[0].GetType().GetElementType();
			int iTotalSize = arrays[0].Length;
			for (int i = 1; i < arrays.Length; i++)
			{
				// Element types must match exactly; an int[] with a long[], or a derived element
				// type, throws instead of being converted.
				if (arrays[i].GetType().GetElementType() != et)
					throw new ArgumentException("Arrays must all be of the same type");

				iTotalSize += arrays[i].Length;
			}
			Array ret = Array.CreateInstance(et, iTotalSize);

			int iLastLen = 0;
			foreach (Array arr in arrays)
			{
				// Arrays are copied in parameter order, so the result starts with the first array.
				Array.Copy(arr, 0, ret, iLastLen, arr.Length);
				iLastLen += arr.Length;
			}

			return ret;
		}


		/// <summary>
		/// Compute a rectangle that fits in the destination rectangle and has the same aspect ratio as the source rectangle.<br />
		/// The rectangle may be larger than the source and is always centered in destRect.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destRect">The rectangle to fit the source area into.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into destRect.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, Rectangle destRect)
		{
			Rectangle r = AspectRect(srcW, srcH, destRect.Width, destRect.Height, HorizontalJust.Center, VerticalJust.Center, true);
			r.X += destRect.X;
			r.Y += destRect.Y;
			return r;
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination rectangle and has the same aspect ratio as the source rectangle.
		/// Also contains support for not "growing" the rectangle beyond the source size when the destination is larger than the source.<br />
		/// The rectangle is always centered in destRect and always has the same aspect ratio as the source.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destRect">The rectangle to fit the source area into.</param>
		/// <param name="allowGrow">Whether to allow the rectangle to be bigger than the source in either dimension.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into destRect.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, Rectangle destRect, bool allowGrow)
		{
			Rectangle r = AspectRect(srcW, srcH, destRect.Width, destRect.Height, HorizontalJust.Center, VerticalJust.Center, allowGrow);
			r.X += destRect.X;
			r.Y += destRect.Y;
			return r;
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination rectangle and has the same aspect ratio as the source rectangle.
		/// Also allows the rectangle to be justified to the specified position within destRect.<br />
		/// The rectangle may be larger than the source and always has the same aspect ratio as the source.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destRect">The rectangle to fit the source area into.</param>
		/// <param name="hjust">The HorizontalJust alignment of the returned value.</param>
		/// <param name="vjust">The VerticalJust alignment of the returned value.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into destRect.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, Rectangle destRect, HorizontalJust hjust, VerticalJust vjust)
		{
			Rectangle r = AspectRect(srcW, srcH, destRect.Width, destRect.Height, hjust, vjust, true);
			r.X += destRect.X;
			r.Y += destRect.Y;
			return r;
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination rectangle and has the same aspect ratio as the source rectangle.
		/// Also allows the rectangle to be justified to the specified position within destRect and allows control over "growing" beyond the source size.<br />
		/// The rectangle always has the same aspect ratio as the source.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destRect">The rectangle to fit the source area into.</param>
		/// <param name="hjust">The HorizontalJust alignment of the returned value.</param>
		/// <param name="vjust">The VerticalJust alignment of the returned value.</param>
		/// <param name="allowGrow">Whether to allow the rectangle to be bigger than the source in either dimension.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into destRect.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, Rectangle destRect, HorizontalJust hjust, VerticalJust vjust, bool allowGrow)
		{
			Rectangle r = AspectRect(srcW, srcH, destRect.Width, destRect.Height, hjust, vjust, allowGrow);
			r.X += destRect.X;
			r.Y += destRect.Y;
			return r;
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination area and has the same aspect ratio as the source area.
		/// The rectangle may be larger than the source and is always centered in the destination area.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destW">The width of the destination area.</param>
		/// <param name="destH">The height of the destination area.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into the rectangle destW x destH.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, int destW, int destH)
		{
			return AspectRect(srcW, srcH, destW, destH, HorizontalJust.Center, VerticalJust.Center, true);
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination area and has the same aspect ratio as the source area.
		/// Also contains support for not "growing" the rectangle beyond the source size when the destination is larger than the source.
		/// The rectangle is always centered in the destination area.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destW">The width of the destination area.</param>
		/// <param name="destH">The height of the destination area.</param>
		/// <param name="allowGrow">Whether to allow the rectangle to be bigger than the source in either dimension.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into the rectangle destW x destH.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, int destW, int destH, bool allowGrow)
		{
			return AspectRect(srcW, srcH, destW, destH, HorizontalJust.Center, VerticalJust.Center, allowGrow);
		}

		/// <summary>
		/// Compute a rectangle that fits in the destination area and has the same aspect ratio as the source area.
		/// Also allows the rectangle to be justified to the specified position within the destination area and allows control over "growing" beyond the source size.
		/// </summary>
		/// <param name="srcW">The width of the source area.</param>
		/// <param name="srcH">The height of the source area.</param>
		/// <param name="destW">The width of the destination area.</param>
		/// <param name="destH">The height of the destination area.</param>
		/// <param name="hjust">The HorizontalJust alignment of the returned value.</param>
		/// <param name="vjust">The VerticalJust alignment of the returned value.</param>
		/// <param name="allowGrow">Whether to allow the rectangle to be bigger than the source in either dimension.</param>
		/// <returns>A Rectangle with the source aspect ratio that fits into the rectangle destW x destH.</returns>
		public static Rectangle AspectRect(int srcW, int srcH, int destW, int destH, HorizontalJust hjust, VerticalJust vjust, bool allowGrow)
		{
			int x, y;

			// An exact size match returns the destination unchanged, skipping float rounding.
			if (srcW == destW && srcH == destH)
				return new Rectangle(0, 0, destW, destH);

			// Calculate the aspect ratio of the source.
			float aspectSrc = 0;
			// A zero height with nonzero width leaves aspectSrc at 0, which makes the width 0; a
			// 0x0 source is treated as square.
			if (srcH != 0)
				aspectSrc = (float)srcW / (float)srcH;
			else if (srcW == 0)
				aspectSrc = 1.0f;

			int w, h;
			// Source is relatively wider than destination, so width is the limiting side. Example:
			// 200x100 into 100x100 gives 100x50 at y 25.
			if (aspectSrc * destH > destW)
			{
				// Without allowGrow a smaller source keeps its own width, so 50x25 into 100x100
				// stays 50x25, centred at (25, 37).
				if (!allowGrow && (destW > srcW))
					w = srcW;
				else
					w = destW;
				// Truncation can make the height one pixel short of the exact ratio.
				h = (int) (w / aspectSrc);
			}
			else
			{
				if (!allowGrow && (destH > srcH))
					h = srcH;
				else
					h = destH;
				w = (int) (h * aspectSrc);
			}

			if (hjust == HorizontalJust.Left)
				x = 0;
			else if (hjust == HorizontalJust.Right)
				x = destW - w;
			else
				x = (destW - w) / 2;

			if (vjust == VerticalJust.Top)
				y = 0;
			else if (vjust == VerticalJust.Bottom)
				y = destH - h;
			else
				y = (destH - h) / 2;

			return new Rectangle(x, y, w, h);
		}

		/// <summary>Given a rectangle, reorient it to other bounds based on justification, useful for mouse event detection code.</summary>
		/// <param name="offset">The offset applied after justifying the rectangle.</param>
		/// <param name="hJust">X = Left, Center, or Right</param>
		/// <param name="vJust">Y = Top, Center, or Bottom</param>
		/// <param name="container">The bounds rect is justified within and kept inside of.</param>
		/// <param name="rect">rect.X and rect.Y are disregarded and recomputed.  Width and height are used unchanged.</param>
		public static void JustifyRect(Point offset, HorizontalJust hJust, VerticalJust vJust, Rectangle container, ref Rectangle rect)
		{
			if (hJust == HorizontalJust.Left)
				rect.X = container.Left;
			else if (hJust == HorizontalJust.Center)
				rect.X = container.X + (container.Width - rect.Width) / 2;
			else if (hJust == HorizontalJust.Right)
				rect.X = container.Right - rect.Width;

			if (vJust == VerticalJust.Top)
				rect.Y = container.Top;
			else if (vJust == VerticalJust.Center)
				rect.Y = container.Y + (container.Height - rect.Height) / 2;
			else if (vJust == VerticalJust.Bottom)
				rect.Y = container.Bottom - rect.Height;

			rect.X += offset.X;
			// Clamping is to 0, not container.Left, so a container with a nonzero origin can still
			// let the rectangle pass its left edge.
			if (rect.X < 0)
				rect.X = 0;
			else if (rect.Right > container.Right)
				rect.X = Math.Max(0, container.Right - rect.Width);

			rect.Y += offset.Y;
			if (rect.Y < 0)
				rect.Y = 0;
			else if (rect.Bottom > container.Bottom)
				rect.Y = Math.Max(0, container.Bottom - rect.Height);
		}
	}
}
