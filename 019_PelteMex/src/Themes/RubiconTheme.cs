namespace PelteMex.Themes
{
	/// <summary>
	/// Theme values that atoms pass when they set up their own look.
	/// </summary>
	public static class RubiconTheme
	{
		/// <summary>
		/// A border width the atom leaves undefined: no theme border of its own, as for a hot
		/// spot, whose outline its renderer draws.
		/// </summary>
		public const int Undefined = 0;
	}
}
