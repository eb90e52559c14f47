using System;

namespace CommonRefactor.Base.DataTypes
{
	/// <summary>
	/// Space around a rectangle's four edges, in pixels. Atoms keep the distances to their
	/// parent's client edges in it, and symbols their inner margins.
	/// </summary>
	public struct AtlasPadding : IEquatable<AtlasPadding>
	{
		public static readonly AtlasPadding Empty = new AtlasPadding(0);

		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public AtlasPadding(int all)
			: this(all, all, all, all)
		{
		}

		public AtlasPadding(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>Left plus right.</summary>
		public int Horizontal => Left + Right;

		/// <summary>Top plus bottom.</summary>
		public int Vertical => Top + Bottom;

		/// <summary>The common value when all four edges are equal, otherwise -1.</summary>
		public int All
		{
			get => (Left == Top && Left == Right && Left == Bottom) ? Left : -1;
			set => Left = Top = Right = Bottom = value;
		}

		public bool Equals(AtlasPadding other) =>
			Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

		public override bool Equals(object obj) => obj is AtlasPadding other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

		public static bool operator ==(AtlasPadding a, AtlasPadding b) => a.Equals(b);

		public static bool operator !=(AtlasPadding a, AtlasPadding b) => !a.Equals(b);

		public override string ToString() => $"{{Left={Left},Top={Top},Right={Right},Bottom={Bottom}}}";
	}
}
