/*
 * Exposes the page size catalog as plain DTOs. The full list and the printable subset are both
 * built from the values of PageSize's dictionaries, in their enumeration order. Each entry is
 * copied field by field, with the unit type turned into its ToString text.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Core;

namespace PelteMex.Rubicon.PageSizes;

public class PageSizeDto
{
    public string Name { get; set; } = string.Empty;
    public string UnitType { get; set; } = string.Empty;
    public double WidthValue { get; set; }
    public double HeightValue { get; set; }
    public bool Printable { get; set; }
}

[RubiconObjectProxyable]
public class PageSizeService
{
    public List<PageSizeDto> GetAllSizes()
    {
        return [.. PageSize.AllPaperSizes.Values.Select(ToDto)];
    }

    public List<PageSizeDto> GetPrintableSizes()
    {
        return [.. PageSize.PrintablePaperSizes.Values.Select(ToDto)];
    }

    private static PageSizeDto ToDto(PageSize ps)
    {
        return new PageSizeDto
        {
            Name = ps.Name,
            WidthValue = ps.Width,
            HeightValue = ps.Height,
            UnitType = ps.UnitType.ToString(),
            Printable = ps.Printable
        };
    }
}
