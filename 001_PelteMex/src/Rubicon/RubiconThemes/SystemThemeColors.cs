/*
 * Holds settable static colors named after system colors. Nothing here assigns them, so each is
 * default(Color), which equals Color.Empty, until set elsewhere; readers such as SystemPagesTheme
 * copy whatever value is present when they run.
 */
using System.Drawing;

using PelteMex.Core;

namespace PelteMex.Rubicon.RubiconThemes
{
	public static class SystemThemeColors
	{
		public static Color Control { get; set; }
		public static Color ControlText { get; set; }
		public static Color Window { get; set; }
		public static Color WindowText { get; set; }
		public static Color GradientActiveCaption { get; set; }
		public static Color GradientInactiveCaption { get; set; }
		public static Color ControlLight { get; set; }
		public static Color ControlLightLight { get; set; }
		public static Color ControlDark { get; set; }
		public static Color ControlDarkDark { get; set; }
	}
}
