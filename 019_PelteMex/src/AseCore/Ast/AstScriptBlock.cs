/*
 * Marks the root block of a parsed script and keeps the full script text, so any node can look up
 * the source line it came from.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstScriptBlock : AstBlock
    {
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstScriptBlock(string scriptText)
        {
            ScriptText = scriptText;
        }

        #endregion
        //=------------------------------------------------------------------------=

        //=------------------------------------------------------------------------=
        #region Node function implementation

        public override AstType Type => AstType.ScriptBlock;

        public override string NodeString => "SCRIPTBLOCK";

        public string ScriptName { get; set; }

        public string ScriptText { get; set; }

        public string GetScriptLine(int lineNumber)
        {
            int marker = 0;
            for (int i = 0; i < lineNumber; i++)
            {
                // Each pass skips one CRLF line ending; only CRLF separates lines.
                marker = ScriptText.IndexOf("\r\n", marker);
                if (marker < 0)
                    break;
                marker += 2;
            }

            if (marker < 0)
                return null;

            // Get the current line of text
            int lineEnd = ScriptText.IndexOf("\r\n", marker);
            return lineEnd < 0 ? ScriptText.Substring(marker) : ScriptText.Substring(marker, lineEnd - marker);
        }

        #endregion
        //=------------------------------------------------------------------------=


    }
}
