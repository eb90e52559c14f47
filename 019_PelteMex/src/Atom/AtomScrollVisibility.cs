namespace PelteMex.Atom
{
    /// <summary>
    /// Controls when scrollbars are visible
    /// </summary>
    public enum AtomScrollVisibility
    {
        /// <summary>
        /// Auto shows scrollbars only when needed.
        /// </summary>
        Off = 0,
        On,
        Auto
    }
}
