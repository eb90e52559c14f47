/*
 * Registers two group box variants under the system group. The first is a plain ThemedGroupbox
 * that keeps all inherited drawing. The second overrides Draw and DrawText with empty bodies, so
 * it paints neither a frame nor a caption.
 */
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasGroupboxClass : ThemeGroupboxClass
	{
		public AtlasGroupboxClass(Theme theme)
			: base(theme)
		{
			AddSubClass(new WinGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0)));
			// Shares the system group with the first variant; the two IDs differ only in the
			// second value, 1 against 0.
			AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.System, 1, 0)));
		}
		
		class WinGroupbox : ThemedGroupbox
		{
			public WinGroupbox(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Windows Group Box", id)
			{}
		}

		class HiddenGroupbox : ThemedGroupbox
		{
			public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id)
				: base(themeClass, "Hidden Group Box", id)
			{}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{}
			public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
			{}
		}
	}
}
