/*
 * Connects atoms' script events to a block-based script editor. GetScript parses the first
 * matching event script with AseEvaluator and turns each top-level AST node into a ScriptBlock,
 * using converters chosen by AstType. SaveScript goes the other way: it compiles blocks back into
 * script text, checks that the text parses, and adds the result as a new event on every given
 * atom. The class also lists callable actions, by category or by search, as ActionBlocks with
 * their parameters. It builds scaled render data for the scriptable atoms on the page of a given
 * atom.
 */
using Autofac.Features.Indexed;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.AseActions;
using PelteMex.AseCore;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;
using PelteMex.AseAtom;
using PelteMex.Rubicon.AtomScripts.Converters;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing.RenderData;

namespace PelteMex.Rubicon.AtomScripts;

/// <summary>
/// Holds an atom's name, unique id and render data, scaled by GetScreenObject to fit within
/// maxSize.
/// </summary>
public class ScreenObject
{
    public string? Name { get; set; }
    public string? Id { get; set; }
    public List<PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRenderData>? RenderData { get; set; }
}


[RubiconObjectProxyable]
public class AtomScriptInterface
{
    private readonly AseActionManager _actionManager;
    private readonly IAtomLookup _atomLookup;
    private readonly IIndex<AstType, IScriptConverter> _converters;
    private readonly IRenderDataGenerator _renderDataGenerator;
    private readonly SearchHelper _searchHelper;

    public AtomScriptInterface(AseActionManager actionManager, IAtomLookup atomLookup, IIndex<AstType, IScriptConverter> converters, IRenderDataGenerator renderDataGenerator)
    {
        _actionManager = actionManager;
        _atomLookup = atomLookup;
        _converters = converters;
        _renderDataGenerator = renderDataGenerator;

        _searchHelper = new SearchHelper(SearchType.all);
    }
    
    public ScriptEventType GetSupportedEventTypes(string[] atomIds)
    {
        // The seed has every bit set, and each atom's flags are ANDed in, so only types that every
        // atom supports remain. For example, {A,B} and {B,C} give {B}. An empty id array returns
        // the seed unchanged.
        return GetAtomsByIds(atomIds).Select(a => a.SupportedEventTypes).Aggregate((ScriptEventType)(~0), (a, e) => a & e);
    }

    public RubiconScript GetScript(string[] atomIds, ScriptEventType type)
    {
        // Events come from all atoms, in id order and then event order. Only the first match is
        // parsed below, so when atoms hold different scripts, the earliest one wins.
        List<ScriptEvent> matches = GetAtomsByIds(atomIds).SelectMany(x => x.Events).Where(x => x.Type == type && !string.IsNullOrEmpty(x.Script)).ToList();
        
        List<ScriptBlock>? scriptBlocks = new();
        // thisObject is always treated as local, so an assignment from it stays a variable
        // reference in CheckForExpressions.
        HashSet<string> localVars = new() {"thisObject"};
        bool isSupported = true;

        // With no matching event, the result is supported, has an empty block list and has a null
        // Raw.
        if (matches is [var scriptEvent, ..])
        {
            AseEvaluator evaluator = new()
            {
                SingleLineMode = true,
            };
            AstScriptBlock tree = evaluator.EvaluateScript(scriptEvent.Script);

            foreach (AstNode astNode in tree.Children)
            {
                // One node without a registered converter, or one its converter rejects, marks the
                // whole script unsupported. It also drops every block gathered so far, so the
                // caller only gets Raw.
                if (_converters.TryGetValue(astNode.Type, out IScriptConverter? converter) && converter.IsNodeSupported(astNode))
                {
                    ScriptBlock? block = converter.ToScriptBlock(astNode);

                    // A supported node whose converter returns null is skipped without marking the
                    // script unsupported.
                    if(block != null)
                    {
                        scriptBlocks.Add(block);

                        if (block.Type == AstType.Assignment)
                        {
                            AssignmentBlock assignmentBlock = (AssignmentBlock)block;
                            // Every assigned name is collected before CheckForExpressions runs. A
                            // variable counts as local even when it is assigned only after the
                            // line that reads it.
                            localVars.Add(assignmentBlock.AssignmentVariable!);
                        }
                    }
                }
                else
                {
                    isSupported = false;
                    scriptBlocks = null;
                    break;
                }
            }
        }

        // Make any assignment to a variable that is not a local variable into an expression
        List<ScriptBlock>? modblocks = scriptBlocks?.Select(b => CheckForExpressions(b, localVars)).ToList();
        
        // Raw keeps the first match's text even when IsSupported is false, and local variable
        // names are sorted alphabetically.
        return new RubiconScript
        {
            IsSupported = isSupported,
            Raw = matches is [var x, ..] ? x.Script : null,
            ScriptBlocks = modblocks,
            LocalVariables = localVars.OrderBy(v=>v).ToList()
        };
    }

    /// <summary>
    /// Compile runs before any atom is touched, so a script that does not parse throws
    /// FormatException and leaves every atom unchanged. The new event is appended, and existing
    /// events of the same type are not removed here.
    /// </summary>
    public void SaveScript(string[] atomIds, ScriptEventType type, ScriptBlock[] blocks)
    {
        string generatedScript = Compile(blocks);

        List<Atom.Atom> atoms = GetAtomsByIds(atomIds);

        ScriptEvent scriptEvent = new(type, generatedScript);

        atoms.ForEach(a =>
        {
            // Each atom gets its own object from Clone rather than one shared ScriptEvent, and its
            // page is flagged dirty.
            a.Events.Add((ScriptEvent)scriptEvent.Clone());
            a.PageOf().IsDirty = true; 
        });
    }

    /// <summary>
    /// Only the first id is used to find the page. No ids, or no page for that id, gives an empty
    /// list. The result is the page's scriptable descendants in depth-first order, and the page
    /// itself is not included.
    /// </summary>
    public List<ScreenObject> GetScreenObjects(string[] atomIds, int maxSize)
    {
        if (atomIds.Length == 0)
            return [];

        Atom.Page? page = _atomLookup.FindAtomById(atomIds[0])?.PageOf();

        if (page == null)
            return [];

        return GetChildren(page).Select(a => GetScreenObject(a, maxSize)).ToList();
    }

    public Dictionary<string, List<ScriptBlock>> GetActions()
    {
        // Each overload of each action group becomes a separate ActionBlock, so a group with three
        // overloads appears three times in its category.
        Dictionary<string, List<AseActionGroup>> catActions = _actionManager.CategoryLists;

        Dictionary<string, List<ScriptBlock>> map = new();

        foreach (KeyValuePair<string, List<AseActionGroup>> catAction in catActions)
        {
            List<ScriptBlock> actions = new();
            
            foreach (AseActionGroup? action in catAction.Value)
            {
                List<ScriptBlock> scriptBlocks = action.OverLoads.Select(ActionToActionBlock).ToList();
                actions.AddRange(scriptBlocks);
            }
            
            map.Add(catAction.Key, actions);
        }

        return map;
    }

    public List<ScriptBlock> Search(string term)
    {
        SearchEntry entry = new(term, true, true);

        // Results keep the order produced by SearchHelper's scoring and comparison. Each result
        // object is cast to AseAction before conversion.
        return _searchHelper.DoSearch(entry, SearchHelper.CheckMultiword, SearchHelper.ScoreMultiword, SearchHelper.CompareResults)
            .Select(r => (AseAction)r.ResultObject)
            .Select(ActionToActionBlock)
            .ToList();
    }

    private ScriptBlock ActionToActionBlock(AseAction? action)
    {
        // DataTag must hold an AseFunctionInfo for this cast. HasReturnValue is false only for
        // void functions, and the parameter named context is left out of the block's Params.
        AseFunctionInfo aseFunctionInfo =(AseFunctionInfo)action!.DataTag; 
            
        return new ActionBlock
        {
            DescriptionKey = action.Description,
            FunctionName = action.Name,
            HasReturnValue = aseFunctionInfo.ReturnParam.Type != typeof(void),
            Params = aseFunctionInfo.Params.Where(p=>p.Name != "context").Select(ToActionBlockParam).ToList()
        };
    }

    /// <summary>
    /// Each parameter starts with an empty LiteralBlock typed from its CLR type. EnumOptions holds
    /// the enum's names for enum parameters and an empty array otherwise.
    /// </summary>
    private ActionBlockParam ToActionBlockParam(AseParamInfo param)
    {
        return new ActionBlockParam()
        {
            Name = param.Name,
            Description = param.Description,
            Type = param.Attribute.ParamType,
            Value = new LiteralBlock()
            {
                ValueType = ToRubiconValueType(param.Type),
            },
            EnumOptions = param.Type.IsEnum ? ActionValueEnum.ToNameArray(param.Type) : [],
        };
    }

    private RubiconValueType ToRubiconValueType(Type type)
    {
        // AtomRef and its subclasses, and object, map to Atom. Int and double map to Number, and
        // bool maps to Boolean. Every other type, including enums, float and long, falls back to
        // String.
        if (type == typeof(AtomRef) || type.IsSubclassOf(typeof(AtomRef)) || type == typeof(object)) return RubiconValueType.Atom;
        if (type == typeof(double) || type == typeof(int)) return RubiconValueType.Number;
        if (type == typeof(bool)) return RubiconValueType.Boolean;
        return RubiconValueType.String;
    }

    /// <summary>
    /// An expression assignment is written verbatim as "name = text", because its text is already
    /// script. Other blocks go through the converter's ToAstNode and then ToScript. Lines are
    /// joined with CRLF.
    /// </summary>
    private string Compile(ScriptBlock[] blocks)
    {
        IEnumerable<string> blocksContent = blocks.Select(scriptBlock =>
        {
            if (IsExpressionAssignment(scriptBlock))
            {
                AssignmentBlock assignment = (AssignmentBlock)scriptBlock;
                LiteralBlock expression = (LiteralBlock)assignment.Value;
                return assignment.AssignmentVariable + " = " + expression.Value;
            }

            AstNode? node = ConvertToAstNode(scriptBlock);
            return ConvertNodeToScript(node);
        });

        // string.Join writes a null entry as an empty line.
        string script = string.Join("\r\n", blocksContent);
        
        // Check the validity of the script by evaluating it; the evaluator gives null for a script that does not parse
        AseEvaluator aseEvaluator = new() { SingleLineMode = true };
        // An empty block array gives an empty script and never throws, whatever the evaluator
        // returns.
        if (aseEvaluator.EvaluateScript(script) == null && blocks.Length > 0)
            throw new FormatException($"The script does not compile: {script}");

        return script;
    }

    private AstNode? ConvertToAstNode(ScriptBlock scriptBlock)
    {
        if (!_converters.TryGetValue(scriptBlock.Type, out IScriptConverter? converter))
            return null;

        return converter.ToAstNode(scriptBlock);
    }

    private string? ConvertNodeToScript(AstNode? node)
    {
        if (!_converters.TryGetValue(node!.Type, out IScriptConverter? converter))
            return null;

        return converter.ToScript(node);
    }

    /// <summary>
    /// Produces a depth-first pre-order list, with each kept child followed by its own descendants.
    /// </summary>
    private List<Atom.Atom> GetChildren(Atom.Atom atom)
    {
        List<Atom.Atom> children = [];
        
        if (atom is AtomOpen { Children.Count: > 0 } open)
        {
            foreach (Atom.Atom child in open.Children)
            {
                // Unless the filter returns exactly Capability.scripting, the child is dropped.
                // Because continue also skips the recursion below, its whole subtree is dropped
                // too.
                if (open.FilterChildCapsForScripting(child, Capability.scripting) != Capability.scripting)
                    continue;

                // A Tab directly under a TabControl is skipped along with everything inside it,
                // for the same reason.
                if(open is TabControl && child is Tab)
                    continue;

                children.Add(child);
                children.AddRange(GetChildren(child));
            }
        }

        return children;
    }

    private List<Atom.Atom> GetAtomsByIds(string[] atomIds)
    {
        // Keeps the order and count of atomIds.
        return atomIds.Select(id=>_atomLookup.FindAtomById(id)).ToList()!;
    }

    private ScreenObject GetScreenObject(Atom.Atom atom, int maxSize)
    {
        // The scale fits the atom into a maxSize square while keeping its aspect ratio. For
        // example, a 200x100 atom with maxSize 50 gives min(0.25, 0.5) = 0.25, so it renders at
        // 50x25.
        float ratio = Math.Min((float) maxSize / (float)atom.Size.Width, (float) maxSize / (float)atom.Size.Height);

        return new ScreenObject
        {
            Name = atom.Name,
            Id = atom.UniqueId,
            RenderData = _renderDataGenerator.GetRenderData(atom, ratio)
        };
    }

    /// <summary>
    /// True only for an Assignment whose value is a Literal with ValueType Expression, which
    /// Compile writes verbatim.
    /// </summary>
    private bool IsExpressionAssignment(ScriptBlock scriptBlock)
    {
        if (scriptBlock.Type != AstType.Assignment)
            return false;

        AssignmentBlock assignmentBlock = (AssignmentBlock)scriptBlock;

        if (assignmentBlock.Value.Type != AstType.Literal)
            return false;

        LiteralBlock valueBlock = (LiteralBlock)assignmentBlock.Value;

        return valueBlock.ValueType == RubiconValueType.Expression;
    }

    /// <summary>
    /// Check for an assignment that is not assigning to a variable and turn it into an expression
    /// </summary>
    /// <param name="b"></param>
    /// <param name="localVars"></param>
    /// <returns></returns>
    private ScriptBlock CheckForExpressions(ScriptBlock b, HashSet<string> localVars )
    {
        if(b.Type != AstType.Assignment)
            return b;

        AssignmentBlock assignment = (AssignmentBlock)b;

        if(assignment.Value.Type != AstType.Variable)
            return b;

        string variableName = ((VariableBlock)assignment.Value).Value!;

        // An assignment from a known local stays a VariableBlock, as in "x = thisObject". In "x =
        // Foo", where Foo is not local, the value becomes an Expression literal "Foo", which
        // Compile writes back as "x = Foo".
        if(localVars.Contains(variableName))
            return b;

        // The replacement block keeps only AssignmentVariable, so the original DescriptionKey and
        // Raw are lost.
        return new AssignmentBlock
        {
            AssignmentVariable = assignment.AssignmentVariable,
            Value = new LiteralBlock { Raw = variableName, ValueType = RubiconValueType.Expression, Value = variableName }
        };
    }
}
