using System;

namespace PelteMex.Core
{
    /// <summary>
    /// A length in one of the design units; pixels are at 96 per inch and printer units at 100 per
    /// inch.
    /// </summary>
    public readonly struct Unit
    {
        public Unit(double value, UnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public UnitType UnitType { get; }

        public Unit To(UnitType unitType) =>
            new Unit(Value / PerInch(UnitType) * PerInch(unitType), unitType);

        /// <summary>How many of the unit make one inch.</summary>
        public static double PerInch(UnitType unitType) => unitType switch
        {
            UnitType.Inches => 1,
            UnitType.Centimeters => 2.54,
            UnitType.Millimeters => 25.4,
            UnitType.Pixels => 96,
            UnitType.Printer => 100,
            _ => throw new ArgumentOutOfRangeException(nameof(unitType), unitType, null)
        };
    }
}
