/*
 * Holds the options for a conversion run. CreateDefault supplies starting values and Validate
 * enforces ranges, since the setters accept any value and nothing else here checks them.
 */
using System;
using PelteMex.TitanConverter;

namespace PelteMex.Rubicon.Rubicon;

public class AtlasPortSettings
{
    public int WarningThreshold { get; set; }
    public int FidelityLevel { get; set; }
    public int SymbolateFidelityLevel { get; set; }
    public bool AutoDividePages { get; set; }
    public string DivideTargetPageSize { get; set; }
    public int DivideOrientation { get; set; }
    public bool KeepUndividedPage { get; set; }
    public bool CenterDividedContent { get; set; }
    public string FallbackFont { get; set; }

    /// <summary>
    /// All numeric defaults fall inside Validate's ranges, and FallbackFont starts empty.
    /// </summary>
    public static AtlasPortSettings CreateDefault()
    {
        return new AtlasPortSettings
        {
            WarningThreshold = 5,
            FidelityLevel = 0,
            SymbolateFidelityLevel = 50,
            // Automatic pagination is a whole-board choice; off by default.
            AutoDividePages = false,
            DivideTargetPageSize = "AutoPrinterFriendly",
            DivideOrientation = 0,
            KeepUndividedPage = false,
            CenterDividedContent = true,
            FallbackFont = string.Empty
        };
    }

    /// <summary>
    /// Checks run in order and the first failure throws ArgumentException. Bounds are inclusive, so
    /// a WarningThreshold of 11 passes and 12 throws. The page size is checked even when
    /// AutoDividePages is false, while FallbackFont and the boolean flags are not checked.
    /// </summary>
    public void Validate()
    {
        if (WarningThreshold is < 0 or > 11)
            throw new ArgumentException($"WarningThreshold must be 0-11, not {WarningThreshold}.");
        if (FidelityLevel is < 0 or > 100)
            throw new ArgumentException($"FidelityLevel must be 0-100, not {FidelityLevel}.");
        if (SymbolateFidelityLevel is < 0 or > 100)
            throw new ArgumentException($"SymbolateFidelityLevel must be 0-100, not {SymbolateFidelityLevel}.");
        if (DivideOrientation is < 0 or > 2)
            throw new ArgumentException($"DivideOrientation must be 0, 1 or 2, not {DivideOrientation}.");
        if (!BoardPaginator.IsSupportedTargetPageSize(DivideTargetPageSize))
            throw new ArgumentException("DivideTargetPageSize '" + DivideTargetPageSize + "' is not a supported page size.");
    }
}
