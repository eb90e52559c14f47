/*
 * Turns script text into an AST. ParseBlock reads one statement per line and hands it to a handler
 * chosen by the leading keyword. The handlers for if, elseif, else, loop, random and option call
 * ParseBlock again for their bodies, until an "end" line sets _isEndingBlock. Expressions go
 * through ParseExpression, a shunting-yard pass: GetToken feeds tokens from a two-slot lookahead
 * buffer, ProcessToken sends operands to _resultList and moves operators, brackets, function calls
 * and variables through _opStack, and BuildTree turns the resulting postfix list into a node tree.
 * Stream position, token buffer, stacks and line counter are fields shared across methods, so one
 * instance parses one text at a time and ResetAll must run before each new text. In SingleLineMode
 * each line is parsed on its own: bodies are not parsed and missing parts become empty placeholder
 * nodes.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Core;
using System;
using System.Collections.Generic;

namespace PelteMex.AseCore.Compiler
{
    public class AseEvaluator
    {
        /// <summary>
        /// When true, block headers get no nested ParseBlock call, a missing condition or loop part
        /// becomes an empty AstNode placeholder, and "end", "break" and "continue" are accepted
        /// anywhere. Also, "end" no longer stops the loop in ParseBlock.
        /// </summary>
        public bool SingleLineMode { get; set; } = false;

        /// <summary>
        /// Output queue of the shunting-yard pass: operands and popped operators in postfix order,
        /// consumed by BuildTree from its last element backwards.
        /// </summary>
        private LinkList<AstNode> _resultList;
        /// <summary>
        /// Holds opening parens and braces, array indexes, function calls, variables and operators
        /// that still wait for their operands. PopOperators and the end of ParseExpression drain it
        /// into _resultList.
        /// </summary>
        private LinkList<AstNode> _opStack;
        /// <summary>
        /// One FuncInfo per function call whose closing paren has not been seen yet. PushFunction
        /// and PopFunction change it together with the function's entry on _opStack, so the two
        /// stay aligned.
        /// </summary>
        private LinkList<FuncInfo> _funcStack;

        /// <summary>
        /// Text being parsed. _streamPos indexes into it, and a negative position means the
        /// tokenizer has nothing left, which GetRawToken treats as end of input.
        /// </summary>
        private string _streamVal;
        /// <summary>
        /// Two-slot token buffer. Slot _curToken holds the current token and the other slot the
        /// lookahead, so GetToken can test pairs such as a word followed by "(" or "&lt;" followed
        /// by "=".
        /// </summary>
        private AseTokenType[] _tokenType = new AseTokenType[2];
        private string[] _tokenValue = new string[2];
        private int[] _tokenLineNumber = new int[2];
        private int _streamPos;
        /// <summary>
        /// Index of the current slot, always 0 or 1; AdvanceToken and GetToken flip it.
        /// </summary>
        private int _curToken;
        /// <summary>
        /// Number of tokens read ahead but not yet consumed. GetToken fills the buffer until this
        /// reaches 2 or an end token is seen, then decrements it once per call.
        /// </summary>
        private int _tokenCount;
        /// <summary>
        /// Bracket depth, raised by "(", "[" and "{" and lowered by their closers in GetRawToken.
        /// End callbacks are consulted only at depth 0, so an "=" or a word like "to" inside
        /// brackets does not end the expression.
        /// </summary>
        private int _parenCount;
        /// <summary>
        /// Line counter stamped onto each token as it is read; only EatRestOfLine advances it.
        /// </summary>
        private int _curLineNumber;

        /// <summary>
        /// Set once GetToken meets end of input, an EOL, a comment or a token its callback rejects.
        /// After that, GetToken reads nothing more and only hands out what is already buffered.
        /// </summary>
        private bool _hitEndToken;

        #region Parsing Helpers

        /// <summary>
        /// Handed to AstNode.Factory for the next token. It is true at the start of an expression
        /// and after operators, commas, opening parens and functions, and false right after a
        /// variable, literal or closing paren.
        /// </summary>
        private bool _unaryAllowed = true;
        #endregion

        /// <summary>
        /// Return false to make the token the end of the expression; GetToken calls this only at
        /// bracket depth 0.
        /// </summary>
        public delegate bool ParserCallbackDelegate(AseTokenType tokenType, string tokenValue, AstNode newNode);

        public AseEvaluator()
        {
            _resultList = new LinkList<AstNode>();
            _opStack = new LinkList<AstNode>();
            _funcStack = new LinkList<FuncInfo>();
        }

        #region Evaluate

        /// <summary>
        /// Returns null for an empty script, a parse that threw, or a parse that produced no
        /// statement node. Line numbers restart at 0 on every call.
        /// </summary>
        public AstScriptBlock EvaluateScript(string script)
        {
            _curLineNumber = 0;

            AstScriptBlock block = EvaluateScriptBlock(new AstScriptBlock(script), script);
            if (block == null || block.NumChildren <= 0) return null;

            if (block != null)
            {
                ReportNode(block);
            }
            return block;
        }

        int indentLevel = 0;

        /// <summary>
        /// Walks every node depth-first, raising indentLevel on the way down and lowering it on the
        /// way up, so the level is back where it started on return.
        /// </summary>
        private void ReportNode(AstNode node)
        {
            indentLevel++;

            foreach(var child in node.Children)
            {
                ReportNode(child);
            }

            indentLevel--;
        }

        /// <summary>
        /// The stream is set before ResetAll so this script starts at position 0. Any exception
        /// during parsing turns the whole result into null rather than a partial tree.
        /// </summary>
        private AstScriptBlock EvaluateScriptBlock(AstScriptBlock block, string script)
        {
            if (string.IsNullOrEmpty(script)) { return null; }

            try
            {
                _streamVal = script;
                ResetAll();
                ParseBlock(block);
                return block;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses one expression with no statement keywords and no parent node. Empty text, a
        /// rejected token or an exception gives null.
        /// </summary>
        public AstNode EvaluateExpression(string expression)
        {
            if (string.IsNullOrEmpty(expression)) { return null; }

            try
            {
                _streamVal = expression;
                ResetAll();
                return ParseExpression(null, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Clears all shared state, including stacks left filled when an earlier ParseExpression
        /// returned early, so a new text starts with empty stacks and position 0.
        /// </summary>
        protected void ResetAll()
        {
            _resultList.Clear();
            _opStack.Clear();
            _funcStack.Clear();
            _streamPos = 0;
            _parenCount = 0;
            _hitEndToken = false;
            _isEndingBlock = false;
            _unaryAllowed = true;
            _inOption = false;

            ResetTokens();
        }
        /// <summary>
        /// Set by an "end" line to stop the current ParseBlock. It also stops every ParseBlock
        /// above it until the if, loop or random handler clears it. That is how one "end" closes an
        /// if together with all its elseif and else parts, or a random together with all its
        /// options.
        /// </summary>
        private bool _isEndingBlock;
        /// <summary>
        /// Parses a block and places it in "curNode".
        /// </summary>
        /// <param name="curNode"></param>
        protected void ParseBlock(AstNode curNode)
        {
            // Reads one statement per pass. The loop ends at end of input or, outside
            // SingleLineMode, after an "end" line.
            while (true)
            {
                // Each statement starts with an empty buffer and bracket depth 0. The first raw
                // token lands in the current slot while _tokenCount stays 0, so a handler that
                // reads afresh overwrites the keyword, whereas AdvanceToken keeps the token as the
                // first one of an expression.
                ResetTokens();

                if (!GetRawToken())
                {
                    return;
                }

                if (_tokenType[_curToken] == AseTokenType.EOL)
                {
                    // Skip blank lines, and ignore them. EOL is only used to keep track of line numbers.
                    EatRestOfLine();
                }
                else if (_tokenType[_curToken] == AseTokenType.Comment)
                {
                    // The comment text becomes its own node, and the rest of the line is then
                    // discarded.
                    AddChildNode(curNode, new AstComment(_tokenValue[_curToken], AstFlag.NewLine)).LineNumber = _tokenLineNumber[_curToken];
                    EatRestOfLine();
                }
                else
                {
                    var tokenText = _tokenValue[_curToken];
                    bool needExpression = false;
                    bool isOption = false;

                    // A line that opens with "{" is an assignment whose target starts with the
                    // brace. AdvanceToken keeps the brace buffered so it becomes part of the
                    // target expression.
                    if (_tokenType[_curToken] == AseTokenType.LeftBrace)
                    {
                        AdvanceToken();
                        needExpression = ParseAssignment(curNode, AstVariableScope.Default);
                    }
                    else if (_tokenType[_curToken] == AseTokenType.Word)
                    {
                        if (String.Equals(tokenText, "end", StringComparison.OrdinalIgnoreCase))
                        {
                            // Outside SingleLineMode, an "end" with no endable ancestor adds
                            // nothing, and its line is simply dropped.
                            if (SingleLineMode || InEndableBlock(curNode, out AstNode parentNode))
                            {
                                var flags = AstFlag.NewLine;

                                // Inside an option, the end closes both the option and its random,
                                // so it is outdented two levels. In SingleLineMode there is no
                                // parent to inspect, so _inOption supplies this.
                                if (_inOption || curNode.Type == AstType.Option)
                                {
                                    flags |= AstFlag.Outdent2;
                                }
                                else
                                {
                                    flags |= AstFlag.Outdent;
                                }

                                AddChildNode(curNode, new AstEnd(flags)).LineNumber = _tokenLineNumber[_curToken];

                                // Only in block mode does "end" stop this loop. The handler that
                                // opened the block clears _isEndingBlock once its nested
                                // ParseBlock returns.
                                if (!SingleLineMode)
                                {
                                    _isEndingBlock = true;
                                    break;
                                }
                            }
                        }
                        else if (String.Equals(tokenText, "break", StringComparison.OrdinalIgnoreCase))
                        {
                            // Outside SingleLineMode, a break or continue with no loop ancestor is
                            // dropped without any node.
                            if (SingleLineMode || InLoop(curNode))
                            {
                                AddChildNode(curNode, new AstBreak(AstFlag.NewLine)).LineNumber = _tokenLineNumber[_curToken];
                            }
                        }
                        else if (String.Equals(tokenText, "continue", StringComparison.OrdinalIgnoreCase))
                        {
                            if (SingleLineMode || InLoop(curNode))
                            {
                                AddChildNode(curNode, new AstContinue(AstFlag.NewLine)).LineNumber = _tokenLineNumber[_curToken];
                            }
                        }
                        else if (String.Equals(tokenText, "return", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseReturn(curNode);
                        }
                        else if (string.Equals(tokenText, "if", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseIf(curNode);
                        }
                        else if (string.Equals(tokenText, "elseif", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseElseIf(curNode);
                        }
                        else if (string.Equals(tokenText, "else", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseElse(curNode);
                        }
                        else if (string.Equals(tokenText, "loop", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseLoop(curNode);
                        }
                        else if (string.Equals(tokenText, "random", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseRandom(curNode);
                        }
                        else if (string.Equals(tokenText, "option", StringComparison.OrdinalIgnoreCase))
                        {
                            isOption = true;
                            needExpression = ParseOption(curNode);
                        }
                        else if (string.Equals(tokenText, "var", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseAssignment(curNode, AstVariableScope.Default);
                        }
                        else if (string.Equals(tokenText, "global", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseAssignment(curNode, AstVariableScope.Global);
                        }
                        else if (string.Equals(tokenText, "local", StringComparison.OrdinalIgnoreCase))
                        {
                            needExpression = ParseAssignment(curNode, AstVariableScope.Local);
                        }
                        else
                        {
                            // Any other word starts a statement that begins with a name, either an
                            // assignment such as "x = 5" or a bare call such as "print(x)".
                            needExpression = ParseVarOrFunction(curNode);
                        }
                    }

                    // In SingleLineMode, _inOption records whether this line was an "option" line,
                    // so a following option or end gets the extra outdent.
                    if (SingleLineMode)
                        _inOption = isOption;

                    // needExpression true means the handler already consumed the rest of its line.
                    // Eating it again here would skip the next line. False, including every failed
                    // handler, makes this loop discard the rest of the line.
                    if (needExpression == false)
                    {
                        EatRestOfLine();
                    }

                    // Stop parsing block
                    if (_isEndingBlock)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Eat the rest of the line and increment the line number
        /// </summary>
        protected void EatRestOfLine()
        {
            // This is the only place line numbers advance, so every handled line must pass through
            // here exactly once for later LineNumber values to match the text.
            _streamPos = AseTokenizer.EatRestOfLine(_streamVal, _streamPos);
            _curLineNumber++;
        }

        /// <summary>
        /// The expression after "return" is read from a reset buffer, so the keyword itself is
        /// dropped. A parsed value becomes the only child, while a bare "return" gives a node with
        /// no children.
        /// </summary>
        protected bool ParseReturn(AstNode curNode)
        {
            var newNode = new AstReturn(AstFlag.NewLine);
            newNode.LineNumber = _tokenLineNumber[_curToken];
            AddChildNode(curNode, newNode);

            ParseExpression(newNode, true);
            EatRestOfLine();
            return true;
        }

        /// <summary>
        /// Tells an assignment from a bare call by the first two tokens. In "x = 1" the "=" ends
        /// the read as EOP and the line goes to ParseAssignment. In "name(" the pair is combined
        /// into a function node and the line is parsed as a statement expression.
        /// </summary>
        protected bool ParseVarOrFunction(AstNode curNode)
        {
            // We already have the first token, so go to the next token and check the token type
            AdvanceToken();
            // After AdvanceToken the name is the buffered first token, so GetToken reads only the
            // second. newNode is set only when CombineTokens merged the pair.
            if (!GetToken(AseTokenType.Equal, out AstNode newNode))
            {
                return false;
            }

            if (_tokenType[_curToken] != AseTokenType.Word && _tokenType[_curToken] != AseTokenType.LeftBrace)
            {
                return false;
            }

            bool isAssignment = false;

            // With no combined node, as in "x = 1" or "{x} = 1", the leading name is taken as an
            // assignment target.
            if (newNode == null)
            {
                isAssignment = true;
            }
            else if (newNode.Type == AstType.Variable)
            {
                isAssignment = true;
            }
            else if (newNode.Type != AstType.Function)
            {
                return false;
            }

            // The first token is processed by hand because GetToken returned it unprocessed. When
            // a function node was combined, that node is what gets pushed.
            ProcessToken(_tokenType[_curToken], _tokenValue[_curToken], newNode);

            // Otherwise the call continues as one expression without a reset, so the function node
            // and its open paren stay on the stacks. The finished tree is attached straight to
            // curNode as a statement.
            if (isAssignment)
            {
                return ParseAssignment(curNode, AstVariableScope.Default);
            }

            // We are approaching a function node which isn't an assignment.
            var node = ParseExpression(curNode, false);
            if (node == null)
            {
                return false;
            }

            // It is a newline expression node.
            node.Flags = AstFlag.NewLine;
            EatRestOfLine();
            return true;
        }

        /// <summary>
        /// Parse an assignment line.
        /// var x = 10 + 20
        /// x = 10 + 20
        /// global x = 10 + 20
        /// local x = 10 + 20
        /// x is a variable node and (10 + 20) is the value node.
        /// </summary>
        /// <param name="curNode"></param>
        /// <param name="scope"></param>
        /// <returns></returns>
        protected bool ParseAssignment(AstNode curNode, AstVariableScope scope)
        {
            // Reads the target up to the first "=" at bracket depth 0, which then sits in the
            // buffer as EOP. If the current token is EOL or a comment instead, no "=" was found.
            // The target must build into a Variable node.
            var variableNode = ParseExpression(null, false, AseTokenType.Equal);
            if (_tokenType[_curToken] == AseTokenType.EOL || _tokenType[_curToken] == AseTokenType.Comment || variableNode == null || variableNode.Type != AstType.Variable)
            {
                return false;
            }

            // The value is read from a reset buffer after the "=" and runs to the end of the line.
            // For example, "var x = 10 + 20" yields an Assignment whose two children are x and the
            // 10 + 20 tree.
            var valueNode = ParseExpression(null, true);
            if (valueNode == null)
            {
                return false;
            }
            ((AstVariable)variableNode).ExplicitScope = scope;

            var newNode = AddChildNode(curNode, new AstAssignment(AstFlag.NewLine));
            newNode.LineNumber = _tokenLineNumber[_curToken];
            AddChildNode(newNode, variableNode);
            AddChildNode(newNode, valueNode);

            EatRestOfLine();
            return true;
        }

        /// <summary>
        /// Builds an If node whose children are the condition and an AstBlock body, and parses the
        /// body until its "end". Clearing _isEndingBlock afterwards lets the enclosing block carry
        /// on.
        /// </summary>
        protected bool ParseIf(AstNode curNode)
        {
            // Parses the expression after the "if"
            var newNode = ParseExpression(null, true);
            if (newNode == null)
            {
                if (SingleLineMode)
                {
                    newNode = new AstNode(_tokenLineNumber[_curToken]);
                }
                else
                {
                    return false;
                }
            }
            // The header line is eaten before the body is parsed, so the nested ParseBlock starts
            // on the next line.
            EatRestOfLine();

            var ifNode = AddChildNode(curNode, new AstIf(AstFlag.NewLine | AstFlag.IndentNext));
            ifNode.LineNumber = _tokenLineNumber[_curToken];
            AddChildNode(ifNode, newNode);

            var newScriptBlock = AddChildBlock(ifNode);
            if (SingleLineMode == false)
            {
                ParseBlock(newScriptBlock);
            }

            _isEndingBlock = false;

            return true;
        }

        /// <summary>
        /// Runs inside the ParseBlock of an if or elseif body. Its body's "end" leaves
        /// _isEndingBlock set, which unwinds that body and every earlier one back to ParseIf.
        /// </summary>
        protected bool ParseElseIf(AstNode curNode)
        {
            var newNode = ParseExpression(null, true);
            if (newNode == null)
            {
                if (SingleLineMode)
                {
                    newNode = new AstNode(_tokenLineNumber[_curToken]);
                }
                else
                {
                    return false;
                }
            }
            EatRestOfLine();

            AstNode elseIfNode;
            // The "elseif" line is read by the ParseBlock of the if's body, so curNode here is that
            // body, whose parent is the if.
            AstNode ifBlock = SingleLineMode ? null : GetIfBlock(curNode);
            // The elseif is added next to the body of the if or preceding elseif found, so a chain
            // of elseif and else lines nests each part inside the previous one. The Outdent flag
            // moves it back to the level of its if.
            if (SingleLineMode || ifBlock != null)
            {
                if (!SingleLineMode)
                {
                    curNode = ifBlock;
                }
                elseIfNode = new AstElseIf(AstFlag.NewLine | AstFlag.Outdent | AstFlag.IndentNext);
                elseIfNode.LineNumber = _tokenLineNumber[_curToken];
            }
            else
            {
                // Found outside any if body, the line is treated as a new if with the same
                // condition.
                elseIfNode = new AstIf(AstFlag.NewLine | AstFlag.IndentNext);
                elseIfNode.LineNumber = _tokenLineNumber[_curToken];
            }

            AddChildNode(curNode, elseIfNode);
            AddChildNode(elseIfNode, newNode);

            var newScriptBlock = AddChildBlock(elseIfNode);
            if (SingleLineMode == false)
            {
                ParseBlock(newScriptBlock);
            }

            return true;
        }

        /// <summary>
        /// Works like ParseElseIf without a condition. The header line is eaten first and the body
        /// runs to the end that closes the whole chain.
        /// </summary>
        protected bool ParseElse(AstNode curNode)
        {
            EatRestOfLine();

            AstNode elseNode;
            AstNode ifBlock = SingleLineMode ? null : GetIfBlock(curNode);
            if (SingleLineMode || ifBlock != null)
            {
                if (!SingleLineMode)
                {
                    curNode = ifBlock;
                }
                elseNode = new AstElse(AstFlag.NewLine | AstFlag.Outdent | AstFlag.IndentNext);
                elseNode.LineNumber = _tokenLineNumber[_curToken];
            }
            else
            {
                // Outside any if body, the else becomes an if whose condition is an AstTrue node.
                elseNode = new AstIf(AstFlag.NewLine | AstFlag.IndentNext);
                elseNode.LineNumber = _tokenLineNumber[_curToken];
                AddChildNode(elseNode, new AstTrue()).LineNumber = _tokenLineNumber[_curToken];
            }

            AddChildNode(curNode, elseNode);

            var newScriptBlock = AddChildBlock(elseNode);
            if (SingleLineMode == false)
            {
                ParseBlock(newScriptBlock);
            }

            return true;
        }

        /// <summary>
        /// Accepts "loop while cond" and "loop x from low to high" with an optional "step inc". A
        /// for loop always gets four children in the order variable, low, high and increment,
        /// followed by its body block.
        /// </summary>
        protected bool ParseLoop(AstNode curNode)
        {
            AstNode loopNode = null;

            // Reads the token after "loop" into the current slot, replacing the keyword.
            if (!GetRawToken())
            {
                // In SingleLineMode, a bare "loop" still produces a for loop with four empty
                // placeholder children.
                if (SingleLineMode)
                {
                    loopNode = AddChildNode(curNode, new AstSimpleForLoop(AstFlag.NewLine | AstFlag.IndentNext));
                    loopNode.LineNumber = _tokenLineNumber[_curToken];
                    // x, low, high, inc
                    AddChildNode(loopNode, new AstNode(_tokenLineNumber[_curToken])); // x
                    AddChildNode(loopNode, new AstNode(_tokenLineNumber[_curToken])); // low
                    AddChildNode(loopNode, new AstNode(_tokenLineNumber[_curToken])); // high
                    AddChildNode(loopNode, new AstNode(_tokenLineNumber[_curToken])); // inc
                    return true;
                }
                return false;
            }
            else if (_tokenType[_curToken] == AseTokenType.Word || _tokenType[_curToken] == AseTokenType.LeftBrace || _tokenType[_curToken] == AseTokenType.EmptyParam)
            {
                bool
                isSimpleForLoop = false;

                if (_tokenType[_curToken] == AseTokenType.Word)
                {
                    if (String.Equals(_tokenValue[_curToken], "while", StringComparison.OrdinalIgnoreCase))
                    {
                        // The reset buffer discards "while", so the condition runs to the end of
                        // the line.
                        var exprNode = ParseExpression(null, true);
                        if (exprNode == null)
                        {
                            if (SingleLineMode)
                            {
                                exprNode = new AstNode(_tokenLineNumber[_curToken]);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        
                        loopNode = AddChildNode(curNode, new AstWhileLoop(AstFlag.NewLine | AstFlag.IndentNext));
                        loopNode.LineNumber = _tokenLineNumber[_curToken];
                        AddChildNode(loopNode, exprNode);
                    }
                    else if (string.Equals(_tokenValue[_curToken], "each", StringComparison.OrdinalIgnoreCase))
                    {
                        // We don't support "each" loops
                    }
                    else
                    {
                        isSimpleForLoop = true;
                    }
                }
                else
                {
                    // We just hit a variable (no loop type seen yet)
                    isSimpleForLoop = true;
                }

                if (isSimpleForLoop)
                {
                    // AdvanceToken keeps the token just read as the first token of the loop
                    // variable expression.
                    AdvanceToken();
                    AstNode exprX = null;
                    AstNode exprLow = null;
                    AstNode exprHigh = null;
                    AstNode exprInc = null;

                    // The variable part ends at the word "from", matched at depth 0 ignoring case.
                    // EOL or a comment at that point means there was no "from".
                    exprX = ParseExpression(null, false, "from");

                    // x, low, high, inc
                    if ((exprX != null) && (_tokenType[_curToken] != AseTokenType.EOL) && (_tokenType[_curToken] != AseTokenType.Comment))
                    {
                        if (exprX.Type != AstType.Variable)
                        {
                            exprX = null;
                        }
                        else
                        {
                            // Each bound is read from a reset buffer after the keyword that ended
                            // the previous part. So "loop i from 1 to 10 step 2" splits into i, 1,
                            // 10 and 2, and without "step" the high bound runs to the end of the
                            // line.
                            exprLow = ParseExpression(null, true, "to");
                            if ((exprLow != null) && (_tokenType[_curToken] != AseTokenType.EOL) && (_tokenType[_curToken] != AseTokenType.Comment))
                            {
                                exprHigh = ParseExpression(null, true, "step");
                                if (exprHigh != null)

                                    if (_tokenType[_curToken] != AseTokenType.EOL && _tokenType[_curToken] != AseTokenType.Comment)
                                    {
                                        exprInc = ParseExpression(null, true);
                                    }
                            }
                        }
                    }

                    // Block mode needs a variable, a low bound and a high bound; SingleLineMode
                    // substitutes empty nodes for any that are missing.
                    if (exprX == null)
                    {
                        if (SingleLineMode)
                        {
                            exprX = new AstNode();
                            exprX.LineNumber = _tokenLineNumber[_curToken];
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (exprLow == null)
                    {
                        if (SingleLineMode)
                        {
                            exprLow = new AstNode();
                            exprLow.LineNumber = _tokenLineNumber[_curToken];
                        }
                        else
                        {
                            return false;
                        }
                    }
                    if (exprHigh == null)
                    {
                        if (SingleLineMode)
                        {
                            exprHigh = new AstNode();
                            exprHigh.LineNumber = _tokenLineNumber[_curToken];
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // A missing step becomes a placeholder in SingleLineMode and AstNumber "1"
                    // otherwise, so "loop i from 1 to 10" gets i, 1, 10 and 1.
                    if (exprInc == null && SingleLineMode)
                    {
                        exprInc = new AstNode();
                        exprInc.LineNumber = _tokenLineNumber[_curToken];
                    }
                    loopNode = AddChildNode(curNode, new AstSimpleForLoop(AstFlag.NewLine | AstFlag.IndentNext));
                    loopNode.LineNumber = _tokenLineNumber[_curToken];
                    AddChildNode(loopNode, exprX);
                    AddChildNode(loopNode, exprLow);
                    AddChildNode(loopNode, exprHigh);

                    if (exprInc != null)
                    {
                        AddChildNode(loopNode, exprInc);
                    }
                    else
                    {
                        AddChildNode(loopNode, new AstNumber("1")).LineNumber = _tokenLineNumber[_curToken];
                    }
                }

                // loopNode stays null only after "each", which neither branch builds, so that line
                // fails and is discarded.
                if (loopNode == null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            EatRestOfLine();

            var newScriptBlock = AddChildBlock(loopNode);
            if (SingleLineMode == false)
            {
                ParseBlock(newScriptBlock);
            }

            // The body's "end" set _isEndingBlock; clearing it lets the enclosing block continue
            // after the loop.
            _isEndingBlock = false;

            return true;
        }

        /// <summary>
        /// The body is parsed directly into randomNode without an AstBlock, so its option lines see
        /// a Random parent. The "end" that closes the last option unwinds through each option back
        /// to here.
        /// </summary>
        protected bool ParseRandom(AstNode curNode)
        {
            EatRestOfLine();

            var randomNode = AddChildNode(curNode, new AstRandom(AstFlag.NewLine | AstFlag.IndentNext));
            randomNode.LineNumber = _tokenLineNumber[_curToken];

            if (SingleLineMode == false)
            {
                ParseBlock(randomNode);
            }

            _isEndingBlock = false;

            return true;
        }

        private bool _inOption = false;

        /// <summary>
        /// Each later "option" line is read inside the previous option's body. It climbs to the
        /// random parent and is added there with Outdent. Options therefore nest on the call stack
        /// but sit side by side under the random node. _isEndingBlock is not cleared here, so the
        /// final "end" reaches ParseRandom.
        /// </summary>
        protected bool ParseOption(AstNode curNode)
        {
            EatRestOfLine();

            AstFlag flags = AstFlag.NewLine | AstFlag.IndentNext;
            if (SingleLineMode)
            {
                if (_inOption)
                {
                    flags |= AstFlag.Outdent;
                }
            }
            else
            {
                if (curNode.Type == AstType.Option)
                {
                    curNode = curNode.Parent;
                    flags |= AstFlag.Outdent;
                }

                // In block mode, an option whose parent is not a random adds nothing, and its line
                // is discarded.
                if (curNode.Type != AstType.Random)
                {
                    // Not sure if this should be a parsing error or not since it will be a
                    // runtime error.
                    return false;
                }
            }

            var optionNode = AddChildNode(curNode, new AstOption(flags));
            optionNode.LineNumber = _tokenLineNumber[_curToken];

            if (SingleLineMode == false)
            {
                ParseBlock(optionNode);
            }

            return true;
        }

        #endregion

        #region Expression

        /// <summary>
        /// The overloads differ only in the end callback: none, a token type, or a word.
        /// </summary>
        protected AstNode ParseExpression(AstNode curNode, bool resetTokens)
        {
            return ParseExpression(curNode, resetTokens, (ParserCallbackDelegate)null);
        }

        /// <summary>
        /// Ends at the first token of endType found at bracket depth 0.
        /// </summary>
        protected AstNode ParseExpression(AstNode curNode, bool resetTokens, AseTokenType endType)
        {
            return ParseExpression(curNode, resetTokens, (tokenType, tokenValue, newNode) =>
                                                         {
                                                             return tokenType != endType;
                                                         });
        }

        /// <summary>
        /// Ends at a word equal to endValue, ignoring case. A null endValue never ends early.
        /// </summary>
        protected AstNode ParseExpression(AstNode curNode, bool resetTokens, String endValue)
        {
            return ParseExpression(curNode, resetTokens, (tokenType, tokenValue, newNode) =>
                                                         {
                                                             if ((endValue != null) &&
                                                                 (tokenType == AseTokenType.Word) &&
                                                                 (string.Equals(tokenValue, endValue, StringComparison.OrdinalIgnoreCase)))
                                                             {
                                                                 return false;
                                                             }

                                                             return true;
                                                         });
        }

        /// <summary>
        /// Processes tokens until GetToken reports the end, an EOL, an EOP from the callback or a
        /// comment. It then moves the remaining stack to the result list in postfix order and lets
        /// BuildTree shape it. With resetTokens false it continues from whatever is already
        /// buffered.
        /// </summary>
        protected AstNode ParseExpression(AstNode curNode, bool resetTokens, ParserCallbackDelegate callback)
        {
            if (resetTokens)
            {
                ResetTokens();
            }

            AstNode newNode;
            while (GetToken(callback, out newNode) && _tokenType[_curToken] != AseTokenType.EOL && _tokenType[_curToken] != AseTokenType.EOP)
            {
                // We don't process comments when in an expression
                if (_tokenType[_curToken] == AseTokenType.Comment)
                {
                    break;
                }

                // A rejected token, such as an unmatched closing bracket or a comma outside a
                // call, makes the whole expression null.
                if (!ProcessToken(_tokenType[_curToken], _tokenValue[_curToken], newNode))
                {
                    return null;
                }
            }

            // Function entries leave through PopFunction so _funcStack drops their FuncInfo too.
            while (_opStack.Count > 0)
            {
                AstNode op = _opStack.Last;

                if (op.Type == AstType.Function)
                {
                    PopFunction();
                }
                else
                {
                    _opStack.RemoveLast();
                }

                _resultList.Add(op);
            }

            AstNode retNode = BuildTree();

            if (retNode != null && curNode != null)
            {
                AddChildNode(curNode, retNode);
            }

            // Emptied so the next expression in the same statement, such as an assignment's value,
            // starts with empty stacks.
            _resultList.Reset();
            _opStack.Clear();
            _funcStack.Clear();
            return retNode;
        }

        /// <summary>
        /// With a null toNode the node is returned unattached, which lets callers build subtrees
        /// before giving them a parent.
        /// </summary>
        protected AstNode AddChildNode(AstNode toNode, AstNode newNode)
        {
            if (toNode != null)
            {
                toNode.Children.Add(newNode);
            }
            return newNode;
        }

        /// <summary>
        /// Creates the flagless body holder that the if, elseif, else and loop handlers parse into.
        /// toNode must not be null.
        /// </summary>
        protected AstBlock AddChildBlock(AstNode toNode)
        {
            var newBlock = new AstBlock(AstFlag.None);
            toNode.Children.Add(newBlock);
            return newBlock;
        }

        #endregion


        /// <summary>
        /// Checks curNode itself first, then each ancestor, and returns the nearest endable node.
        /// </summary>
        public static bool InEndableBlock(AstNode curNode, out AstNode parentBlock)
        {
            while (curNode != null)
            {
                if (curNode.IsEndableBlock)
                {
                    parentBlock = curNode;
                    return true;
                }
                curNode = curNode.Parent;
            }

            parentBlock = null;
            return false;
        }

        /// <summary>
        /// Checks curNode itself and then each ancestor for a Loop node.
        /// </summary>
        public static bool InLoop(AstNode curNode)
        {
            while (curNode != null)
            {
                if (curNode.Type == AstType.Loop)
                {
                    return true;
                }
                curNode = curNode.Parent;
            }

            return false;
        }

        /// <summary>
        /// Only a body Block whose parent is an If or ElseIf counts, i.e. the elseif/else line stands
        /// in the body of that if.
        /// </summary>
        public static AstNode GetIfBlock(AstNode curNode)
        {
            // curNode must not be null, or this access throws a NullReferenceException.
            if (curNode.Type != AstType.Block)
            {
                return null;
            }

            curNode = curNode.Parent;
            if (curNode == null || (curNode.Type != AstType.If && curNode.Type != AstType.ElseIf))
            {
                return null;
            }

            return curNode;
        }

        #region Parsing Helper functions

        /// <summary>
        /// Clears the lookahead, bracket depth and unary state but not the stream position, so
        /// reading resumes right after the last token taken.
        /// </summary>
        protected void ResetTokens()
        {
            _tokenType[0] = _tokenType[1] = AseTokenType.None;
            _curToken = 0;
            _tokenCount = 0;
            _parenCount = 0;
            _hitEndToken = false;
            _unaryAllowed = true;
        }

        /// <summary>
        /// Reads one token into the current slot and adjusts the bracket depth for openers and
        /// closers. It returns false once the stream position is negative or the token type is
        /// None.
        /// </summary>
        protected bool GetRawToken()
        {
            if (_streamPos >= 0)
            {
                _streamPos = AseTokenizer.GetToken(_streamVal, _streamPos, out _tokenValue[_curToken], out _tokenType[_curToken]);
            }
            _tokenLineNumber[_curToken] = _curLineNumber;

            if (_tokenType[_curToken] == AseTokenType.LeftParen || _tokenType[_curToken] == AseTokenType.LeftBracket || _tokenType[_curToken] == AseTokenType.LeftBrace)
            {
                _parenCount++;
            }
            else if (_tokenType[_curToken] == AseTokenType.RightParen || _tokenType[_curToken] == AseTokenType.RightBracket || _tokenType[_curToken] == AseTokenType.RightBrace)
            {
                _parenCount--;
            }

            return (_streamPos >= 0) && (_tokenType[_curToken] != AseTokenType.None);
        }

        /// <summary>
        /// Keeps the current token buffered by counting it as read ahead and flipping the slot, so
        /// the next read fills the other slot.
        /// </summary>
        protected void AdvanceToken()
        {
            _tokenCount++;
            _curToken = _curToken == 1 ? 0 : 1;
        }

        protected bool GetToken(AseTokenType endType, out AstNode newNode)
        {
            return GetToken((tokenType, tokenValue, new_node) =>
                            {
                                return tokenType != endType;
                            }
                            , out newNode);
        }

        /// <summary>
        /// Fills the slots alternately. From an empty buffer with _curToken 0, the first read goes
        /// to slot 0 and the second to slot 1, leaving _curToken at 0, the older token returned
        /// now, with slot 1 as lookahead. The next call refills slot 0 and the flip makes slot 1
        /// current.
        /// </summary>
        protected bool GetToken(ParserCallbackDelegate callback, out AstNode newNode)
        {
            int nextToken = (_curToken == 1 ? 0 : 1);

            // After the end, the first call returns the buffered token, which is the end token
            // itself. Later calls with an empty buffer keep returning the same slot.
            if (_hitEndToken)
            {
                // Already got both tokens, just use the last one.
                if (_tokenCount > 0)
                {
                    _curToken = nextToken;
                }

                newNode = null;
            }
            else
            {
                while (_tokenCount < 2)
                {
                    if (!GetRawToken())
                    {
                        _hitEndToken = true;
                    }
                    else if ((_tokenType[_curToken] == AseTokenType.EOL) || (_tokenType[_curToken] == AseTokenType.Comment))
                    {
                        _hitEndToken = true;
                    }
                    else if (_parenCount == 0 && callback != null &&
                        !callback(_tokenType[_curToken], _tokenValue[_curToken], null))
                    {
                        _hitEndToken = true;
                        // The rejected token is retyped EOP so callers can tell it apart from EOL
                        // or a comment. Its text has already been consumed from the stream.
                        _tokenType[_curToken] = AseTokenType.EOP;
                    }

                    nextToken = _curToken;
                    _curToken = (_curToken == 1 ? 0 : 1);
                    _tokenCount++;

                    if (_hitEndToken)
                    {
                        break;
                    }
                }

                // Only two real tokens are merged. When they are, the second slot is emptied and
                // the count drops, so after the decrement the merged pair counts as consumed and
                // both slots are refilled next time.
                if (_tokenCount == 2 && !_hitEndToken)
                {
                    if (CombineTokens(_tokenType[_curToken], _tokenValue[_curToken], _tokenType[nextToken], out newNode))
                    {
                        _tokenCount = 1;
                        _tokenType[nextToken] = AseTokenType.None;
                    }
                }
                else
                {
                    newNode = null;
                }
            }

            _tokenCount--;
            // EOL, Comment and EOP count as real tokens here, so callers test the type themselves.
            return (_tokenType[_curToken] != AseTokenType.None);
        }

        /// <summary>
        /// One shunting-yard step. Literals go straight to the result list. Operators first pop
        /// stacked entries until ComparePrecendence against the top is positive or a bracket,
        /// function or index is reached, and are then pushed.
        /// </summary>
        protected bool ProcessToken(AseTokenType tokenType, string tokenValue, AstNode newNode)
        {
            bool res = true;
            bool tempUnaryAllowed = _unaryAllowed;
            _unaryAllowed = true;

            if (tokenType == AseTokenType.Comma)
            {
                res = ProcessCommaToken();
            }
            else if (tokenType == AseTokenType.EmptyParam)
            {
                // An empty parameter token is pushed as an empty placeholder operand.
                newNode = new AstNode(_tokenLineNumber[_curToken]);
                PushResult(newNode);
            }
            else if (tokenType == AseTokenType.RightParen || tokenType == AseTokenType.RightBracket)
            {
                res = ProcessRightParenToken(tokenType);
            }
            else
            {
                // A node combined by GetToken takes priority over the factory. The factory
                // receives the unary state from before this token.
                var astNode = newNode != null ? newNode : AstNode.Factory(tokenType, tokenValue, tempUnaryAllowed);
                if (astNode != null)
                {
                    astNode.LineNumber = _tokenLineNumber[_curToken];

                    // Variables are stacked like operators rather than output, so index
                    // expressions that follow can become their operands in BuildTree.
                    if (astNode.Type == AstType.Variable)
                    {
                        _unaryAllowed = false;

                        // For a closing-brace token that builds a Variable, operators are popped
                        // to the nearest opener, which is removed, and a missing opener is an
                        // error. Otherwise operators are popped by the variable's precedence.
                        bool isArray = (tokenType == AseTokenType.RightBrace);

                        res = PopOperators(isArray ? null : astNode, isArray, isArray);

                        _opStack.Add(astNode);
                    }
                    else if (astNode.Type == AstType.Literal)
                    {
                        _unaryAllowed = false;

                        PushResult(astNode);
                    }
                    else if (astNode.TokenType == AseTokenType.LeftBrace)
                    {
                        _opStack.Add(astNode);
                    }
                    else if (astNode.TokenType == AseTokenType.LeftParen)
                    {
                        _opStack.Add(astNode);
                    }
                    else if (astNode.Type == AstType.ArrayIndex)
                    {
                        // An index right after a variable adds an operand to that variable, so in
                        // BuildTree the index expression becomes one more child of it. The index
                        // entry itself is removed without output when its closer arrives.
                        if (_opStack.Count > 0 && _opStack.Last.Type == AstType.Variable)
                        {
                            _opStack.Last.IncOperandCount();
                        }

                        res = PopOperators(astNode, false, false);

                        _opStack.Add(astNode);
                    }
                    else if (astNode.Type == AstType.Function)
                    {
                        // A call is pushed on both stacks, so commas and the closing paren can
                        // find its FuncInfo.
                        PushFunction(astNode);
                    }
                    else if (astNode.Type == AstType.Operator)
                    {
                        res = PopOperators(astNode, false, false);
                        _opStack.Add(astNode);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// For "f(a, )" the trailing comma leaves HasComma set, so an empty placeholder argument is
        /// pushed. Then operators are popped to the nearest function, index or opener, which is
        /// removed. An empty stack first means an unmatched closer.
        /// </summary>
        private bool ProcessRightParenToken(AseTokenType tokenType)
        {
            // If it is a function, and it has no params, push a null param. IFF it was an empty param
            if (tokenType == AseTokenType.RightParen)
            {
                if (_opStack.Count > 0 && _opStack.Last.Type == AstType.Function)
                {
                    FuncInfo func = _funcStack.Last;
                    if (func != null)
                    {
                        if (func.HasComma)
                        {
                            PushResult(new AstNode(_tokenLineNumber[_curToken]));
                        }
                    }
                }
            }

            _unaryAllowed = false;
            return PopOperators(null, true, true);
        }

        /// <summary>
        /// Pops the current argument's operators down to its function. A comma with no open call
        /// prints an error and fails. For "f(, b)" the empty first argument gets a placeholder, and
        /// clearing AddedCurParam makes the next result count as a new argument.
        /// </summary>
        private bool ProcessCommaToken()
        {
            if (!PopOperators(null, false, false))
            {
                return false;
            }

            FuncInfo func = _funcStack.Last;

            if (func == null)
            {
                Console.WriteLine("Error: incorrect comma"); // Error;
                return false;
            }
            else
            {
                bool res = true;
                if (!func.AddedCurParam)
                {
                    PushResult(new AstNode(_tokenLineNumber[_curToken]));
                }

                func.AddedCurParam = false;
                func.HasComma = true;
                return res;
            }
        }

        /// <summary>
        /// Per-call bookkeeping kept on _funcStack while the call's arguments are read.
        /// </summary>
        private class FuncInfo : LinkListNode<FuncInfo>
        {
            public FuncInfo(AstNode node)
            {
                Node = node;
                AddedCurParam = false;
            }

            /// <summary>
            /// The function node whose operand count grows by one per argument.
            /// </summary>
            public AstNode Node;
            /// <summary>
            /// Whether the argument being read has already produced a result and been counted.
            /// </summary>
            public bool AddedCurParam;
            /// <summary>
            /// True right after a comma until the next result, so a ")" in that state means a
            /// trailing empty argument.
            /// </summary>
            public bool HasComma;
        };

        #endregion

        #region Build Tree

        /// <summary>
        /// Walks the postfix list from its last element, the root, towards the first. Each node is
        /// attached under the current parent, and operator, function and variable nodes then become
        /// the parent. Once a parent's children reach NumOperands the walk climbs via Parent. For
        /// "1 2 3 * +" with binary operators, + is the root, * goes under it, 3 and 2 under *, and
        /// 1 under +.
        /// </summary>
        protected AstNode BuildTree()
        {
            AstNode rootNode = null;
            AstNode parentNode = null;
            AstNode next;

            int i = 0;

            for (var curNode = _resultList.Last; curNode != null; curNode = next)
            {
                next = curNode.Prev;

                if (parentNode == null)
                {
                    parentNode = rootNode = curNode;
                }
                else if (curNode.TokenType != AseTokenType.LeftParen)
                {
                    _resultList.ToListAt(curNode, parentNode.Children, null);
                }

                i++;

                if (curNode.Type == AstType.Operator || curNode.Type == AstType.Function || curNode.Type == AstType.Variable)
                {
                    parentNode = curNode;
                }
                else if (curNode.TokenType == AseTokenType.LeftParen)
                {
                    // A "(" in the list is a group marker output by PopOperators, and the node
                    // before it is the top of the parenthesised group. For "(1 + 2)" the list is
                    // "1 2 + (". The marker is visited first and becomes the root, so the root is
                    // reset and + becomes the root, flagged IsGroup.
                    if (next != null)
                    {
                        next.AddFlag(AstFlag.IsGroup);
                    }

                    if (curNode == parentNode)
                    {
                        // The first left parenthesis was one that found no functions or operators, meaning it
                        // isn't actually part of the tree so we need to reset.
                        rootNode = null;
                        parentNode = null;
                    }

                    _resultList.Remove(curNode);
                    curNode = next;
                    continue;
                }

                while (parentNode != null && parentNode.NumChildren == parentNode.NumOperands)
                {
                    parentNode = parentNode.Parent;
                }

                curNode = next;
            }

            return rootNode;
        }
        #endregion

        #region Stack functions

        /// <summary>
        /// Merges two tokens into one node: a non-keyword word followed by "(" into a call named by
        /// the word, "!=" and "&lt;&gt;" into not-equal, and "&lt;=" and "&gt;=" into their
        /// comparisons. Any other pair returns false, and both tokens stay separate.
        /// </summary>
        private bool CombineTokens(AseTokenType first, string firstVal, AseTokenType second, out AstNode newNode)
        {
            newNode = null;
            if (first == AseTokenType.None || second == AseTokenType.None) { return false; }

            if (first == AseTokenType.Word)
            {
                if (!AstOperatorKeyword.IsKeyword(firstVal) && second == AseTokenType.LeftParen)
                {
                    newNode = new AstFunction(firstVal);
                }
            }
            else if (second == AseTokenType.Equal)
            {
                if (first == AseTokenType.Not)
                {
                    newNode = new AstNotEqual();
                }
                else if (first == AseTokenType.LessThan)
                {
                    newNode = new AstLessThanOrEqual();
                }
                else if (first == AseTokenType.GreaterThan)
                {
                    newNode = new AstGreaterThanOrEqual();
                }
            }
            else if (first == AseTokenType.LessThan && second == AseTokenType.GreaterThan)
            {
                newNode = new AstNotEqual();
            }

            if (newNode != null)
            {
                newNode.LineNumber = _tokenLineNumber[_curToken];
            }

            return newNode != null;
        }

        /// <summary>
        /// Inside a call, only the first result of each argument counts it, so "f(a + b)" gives the
        /// function one operand. A function popped at its ")" is pushed after its FuncInfo is gone,
        /// so a nested call counts as one argument of the enclosing call.
        /// </summary>
        private void PushResult(AstNode node)
        {
            _resultList.Add(node);
            FuncInfo func = _funcStack.Last;
            if (func != null)
            {
                func.HasComma = false;
                if (!func.AddedCurParam)
                {
                    func.Node.IncOperandCount();
                    func.AddedCurParam = true;
                }
            }
        }

        private void PushFunction(AstNode node)
        {
            _opStack.Add(node);
            _funcStack.Add(new FuncInfo(node));
        }

        private void PopFunction()
        {
            _opStack.RemoveLast();
            _funcStack.RemoveLast();
        }

        /// <summary>
        /// With removeLeftParen false, this stops at a function, index, "(" or "{" and leaves it
        /// stacked. With true, it removes the first such entry: a function goes to the output, "("
        /// goes to the output as a group marker, "{" and an index are dropped. Other entries are
        /// popped while ComparePrecendence is not positive; a null precedenceNode pops them all. An
        /// empty stack is an error only when unmatchedError is set.
        /// </summary>
        private bool PopOperators(AstNode precedenceNode, bool removeLeftParen, bool unmatchedError)
        {
            while (true)
            {
                if (_opStack.Count <= 0 || _opStack.Last == null)
                {
                    if (unmatchedError)
                    {
                        Console.WriteLine("Error: unmatched paren 1"); // Error;
                        return false;
                    }
                    return true;
                }

                AstNode checkNode = _opStack.Last;
                if (checkNode.Type == AstType.Function)
                {
                    if (!removeLeftParen)
                    {
                        break;
                    }

                    PopFunction();
                    PushResult(checkNode);
                    break;
                }
                else if (checkNode.Type == AstType.ArrayIndex)
                {
                    if (!removeLeftParen)
                    {
                        break;
                    }

                    _opStack.RemoveLast();
                    break;
                }
                else if (checkNode.TokenType == AseTokenType.LeftParen || checkNode.TokenType == AseTokenType.LeftBrace)
                {
                    if (!removeLeftParen)
                    {
                        break;
                    }

                    _opStack.RemoveLast();
                    if (checkNode.TokenType == AseTokenType.LeftParen)
                    {
                        PushResult(checkNode);
                    }

                    break;
                }
                else if (precedenceNode != null && precedenceNode.ComparePrecendence(checkNode) > 0)
                {
                    break;
                }

                _opStack.RemoveLast();
                PushResult(checkNode);
            }

            return true;
        }

        #endregion

    }
}
