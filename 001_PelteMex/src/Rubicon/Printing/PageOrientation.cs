namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Represents how the pages of the printout should be oriented.
    /// </summary>
    public enum PageOrientation
    {
        /// <summary>
        /// The numeric values are stored, so a new member must be added at the end.
        /// </summary>
        Portrait, // These values are serialized, do not re-order
        Landscape,
        PerPage,
        // Spellings that some callers use for the first two.
        PORTRAIT = Portrait,
        LANDSCAPE = Landscape
    }
}
