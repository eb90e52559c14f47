// Stands in for MAUI's Windows FontNamedSizeService, which turns a named font size (Micro, Small...)
// into points; plain net10.0 has none, and XAML styles that name a size need it to load. The sizes
// follow the WinUI type ramp.
using Microsoft.Maui.Controls.Internals;

namespace HostStandIns;

#pragma warning disable CS0612, CS0618 // NamedSize is obsolete, and so is the service that serves it.
internal sealed class FontNamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro or NamedSize.Caption => 12,
        NamedSize.Medium => 17,
        NamedSize.Large or NamedSize.Title => 28,
        NamedSize.Subtitle => 20,
        NamedSize.Header => 40,
        _ => 14,
    };
}
#pragma warning restore CS0612, CS0618
