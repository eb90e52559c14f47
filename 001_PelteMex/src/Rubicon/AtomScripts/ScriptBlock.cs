/*
 * Models script editor blocks. Each subclass fixes its AstType, which is the key for choosing a
 * converter and for casting a block back to its subclass.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts;

public abstract class ScriptBlock
{
    public abstract AstType Type { get; }
    public string? DescriptionKey { get; set; }
    public string? Raw { get; set; }
}

public class LiteralBlock : ScriptBlock
{
    public override AstType Type => AstType.Literal;
    public RubiconValueType ValueType { get; set; }
    public string? Value { get; set; }
}

public class VariableBlock : ScriptBlock
{
    public override AstType Type => AstType.Variable;
    public RubiconValueType ValueType { get; set; }
    public string? Value { get; set; }
}

public class AssignmentBlock : ScriptBlock
{
    public override AstType Type => AstType.Assignment;
    public string? AssignmentVariable { get; set; }
    /// <summary>
    /// Holds either a VariableBlock, or a LiteralBlock with ValueType Expression whose Value is raw
    /// script text written out as is.
    /// </summary>
    public ScriptBlock? Value { get; set; }
}

public class ActionBlock : ScriptBlock
{
    public override AstType Type => AstType.Function;
    public string? FunctionName { get; set; }
    public bool HasReturnValue { get; set; }
    public List<ActionBlockParam>? Params { get; set; }
}

public class ActionBlockParam
{
    public string? Description { get; set; }
    public string? Name { get; set; }
    public PelteMex.AseActionCommon.ActionParamType Type { get; set; }
    /// <summary>
    /// Starts as an empty LiteralBlock whose ValueType comes from the parameter's CLR type.
    /// </summary>
    public ScriptBlock? Value { get; set; }
    /// <summary>
    /// Holds the enum's names for enum parameters and is empty for all others.
    /// </summary>
    public string[]? EnumOptions { get; set; }
}
