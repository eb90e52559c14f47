/*
 * Describes a named page size by width and height in the unit it was defined in, converting on
 * request through Unit, whose To divides by the source unit's count per inch and multiplies by the
 * target's. Two static tables keyed by name hold the built-in sizes, the second filtered from the
 * first by the Printable flag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.Core
{
    /// <summary>
    /// A named page size in the unit it is defined in (paper in inches or millimetres, screens in
    /// pixels); only paper sizes are printable.
    /// </summary>
    public class PageSize
    {
        public PageSize(string name, double width, double height, UnitType unitType, bool printable)
        {
            Name = name;
            Width = width;
            Height = height;
            UnitType = unitType;
            Printable = printable;
        }

        public string Name { get; }

        public double Width { get; }

        public double Height { get; }

        public UnitType UnitType { get; }

        public bool Printable { get; }

        /// <summary>
        /// Each side is converted on its own and narrowed to float; A4 (210 by 297 mm) in pixels
        /// gives 210 / 25.4 * 96 ≈ 793.7 by 297 / 25.4 * 96 ≈ 1122.5.
        /// </summary>
        public SizeF GetSize(UnitType unitType) => new(
            (float)new Unit(Width, UnitType).To(unitType).Value,
            (float)new Unit(Height, UnitType).To(unitType).Value);

        /// <summary>Keyed by name, in the order listed here.</summary>
        public static IReadOnlyDictionary<string, PageSize> AllPaperSizes { get; } = new[]
        {
            new PageSize("Letter", 8.5, 11, UnitType.Inches, true),
            new PageSize("Legal", 8.5, 14, UnitType.Inches, true),
            new PageSize("Ledger", 11, 17, UnitType.Inches, true),
            new PageSize("A0", 841, 1189, UnitType.Millimeters, true),
            new PageSize("A1", 594, 841, UnitType.Millimeters, true),
            new PageSize("A2", 420, 594, UnitType.Millimeters, true),
            new PageSize("A3", 297, 420, UnitType.Millimeters, true),
            new PageSize("A4", 210, 297, UnitType.Millimeters, true),
            new PageSize("A5", 148, 210, UnitType.Millimeters, true),
            new PageSize("A6", 105, 148, UnitType.Millimeters, true),
            new PageSize("A7", 74, 105, UnitType.Millimeters, true),
            new PageSize("A8", 52, 74, UnitType.Millimeters, true),
            new PageSize("1024x768", 1024, 768, UnitType.Pixels, false),
            new PageSize("1280x800", 1280, 800, UnitType.Pixels, false),
            new PageSize("1920x1080", 1920, 1080, UnitType.Pixels, false),
        }.ToDictionary(p => p.Name);

        /// <summary>
        /// Reads AllPaperSizes, so it must stay declared after it, as static initializers run in
        /// textual order; a repeated name in either table makes ToDictionary throw while the type
        /// initializes.
        /// </summary>
        public static IReadOnlyDictionary<string, PageSize> PrintablePaperSizes { get; } =
            AllPaperSizes.Values.Where(p => p.Printable).ToDictionary(p => p.Name);
    }
}
