namespace PelteMex.AppManager
{
    /// <summary>
    /// Explicit values select which status bar field receives the text.
    /// </summary>
    public enum StatusTextType
    {
        StatusHelp = 0,
        StatusSelections = 1,
        StatusCoords = 2,

        // Names the design-mode code uses for these fields
        Help = StatusHelp,
        Normal = StatusHelp,
        Permanent = StatusHelp,
        UserNotification = StatusHelp,
        Selection = StatusCoords
    }
}
