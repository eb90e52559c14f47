namespace PelteMex.Rubicon.Printing;

/// <summary>
/// Represents how a print page should scale the grid.
/// </summary>
public enum PrintPageScaling
{
    /// <summary>
    /// The page should be printed at actual size whenever possible.
    /// </summary>
    Actual,

    /// <summary>
    /// The page should be fit on a single printed page.
    /// </summary>
    Fit,

    /// <summary>
    /// The page should be shifted to the center of a single printed page.
    /// </summary>
    Center
}
