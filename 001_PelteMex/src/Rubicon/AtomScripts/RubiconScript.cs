/*
 * Holds GetScript's result: the raw script text, its blocks when every node converts, and the
 * sorted local variable names.
 */
namespace PelteMex.Rubicon.AtomScripts;

public class RubiconScript
{
    public bool IsSupported { get; set; }
    public List<ScriptBlock>? ScriptBlocks { get; set; }
    public List<string>? LocalVariables { get; set; }
    public string? Raw { get; set; }
}
