namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// A place where the converter could not reproduce a font the activity asked for and rendered
/// with a stand-in instead. This is what a layout report lists so that a wrong-looking board can
/// be told apart from a converter defect.
/// </summary>
public class FontSubstitution
{
    /// <summary>The face allocated to the text, as the activity names it.</summary>
    public string OriginalFont { get; set; }

    /// <summary>The face the converter actually measured and drew with.</summary>
    public string SubstituteFont { get; set; }
}
