using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Color = System.Drawing.Color;

namespace PelteMex.Rubicon.Drawing.Themes;

/// <summary>
/// Utility methods that convert theme properties to general render properties 
/// </summary>
internal class ThemePropConverter
{
    /// <summary>Converts from a ThemeProp to relevant data in GenericAtomRenderData</summary>
    public static void SetThemeRefProps(GenericAtomRenderData data, ThemeProp themeProp)
    {
        data.Background = new Brush
        {
            Color    = Convert(themeProp.BgColor),
            Gradient = Convert(themeProp.BgGradient),
            GradientColor = Convert(themeProp.BgGradientColor)
        };

        // A pen built from border colour, width and line style; a null colour is passed through as
        // is.
        data.Border = new Pen(
            Convert(themeProp.BorderColor),
            Convert(themeProp.BorderWidth),
            Convert(themeProp.BorderStyle)
        );

        data.FontColor = Convert(themeProp.FontColor);
        data.FontBgColor = Convert(themeProp.FontBgColor);
        data.Font = BuildAtomFont(themeProp);
    }

    /// <summary>Converts to nullable colof for legacy reason</summary>
    public static Color? Convert(ThemeColorRef colorRef) => colorRef.CurVal;

    public static int Convert(ThemeIntRef intRef) => intRef.CurVal;

    /// <summary>
    /// Assumes the string reference always has a value; null is not checked.
    /// </summary>
    public static string Convert(ThemeStringRef stringRef) => stringRef.CurVal!;

    public static T Convert<T>(ThemeEnumRef<T> enumRef) where T: struct => enumRef.CurVal;

    public static AtomFont BuildAtomFont(ThemeProp themeProp) =>new AtomFont(
            Convert(themeProp.FontFamily),
            Convert(themeProp.FontSize) * 4f / 3f,  // Convert from pointSize to css font.size in points.
            Convert(themeProp.FontStyle)
        );
}
