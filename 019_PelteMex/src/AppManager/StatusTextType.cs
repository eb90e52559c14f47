namespace PelteMex.AppManager
{
    /// <summary>
    /// Explicit values select which status bar field receives the text.
    /// </summary>
    public enum StatusTextType
    {
        StatusHelp = 0,
        StatusSelections = 1,
        StatusCoords = 2
    }
}
