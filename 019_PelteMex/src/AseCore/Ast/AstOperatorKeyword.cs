/*
 * Recognizes the word operators AND, OR and NOT in parsed text. A static table of three entries is
 * built the first time IsKeyword runs and reused after that; each call compares the given word
 * against every entry without regard to letter case.
 */
using System;

namespace PelteMex.AseCore.Ast
{
    //=------------------------------------------------------------------------=
    #region AstOperatorKeyword class

    public class AstOperatorKeyword
    {
        /// <summary>
        /// The type and name are fixed by the constructor; IsKeyword compares only the name.
        /// </summary>
        public AstOperatorKeywordType _type;
        public string _name;

        //=------------------------------------------------------------------------=
        #region Locals

        private static AstOperatorKeyword[] _keywordList;
    
        #endregion
        //=------------------------------------------------------------------------=
        //=------------------------------------------------------------------------=
        #region Constructors

        public AstOperatorKeyword(AstOperatorKeywordType type, string name)
        {
            _type = type;
            _name = name;
        }

        #endregion
        //=------------------------------------------------------------------------=
        //=------------------------------------------------------------------------=
        #region Helper functions

        // These functions are used to parse keywords from string input

        public static bool IsKeyword(string name)
        {
            // The table must exist before the scan below reads it.
            MaybeBuildList();
            for (int i = 0; i < _keywordList.Length; i++)
            {
                // A case-insensitive comparison, so and, Or and NOT all count as keywords, while a
                // null name matches none.
                if (string.Equals(name, _keywordList[i]._name, StringComparison.OrdinalIgnoreCase))
                    return true; // it is a keyword
            }
            return false; // not a keyword
        }

        #endregion
        //=------------------------------------------------------------------------=
        #region Helper functions

        private static void MaybeBuildList()
        {
            // The table is filled only once; every later call finds it already built and leaves it
            // alone.
            if (_keywordList == null)
            {
                // Initialize the keywords
                _keywordList = new AstOperatorKeyword[3];

                int i = 0;
                _keywordList[i++] = new AstOperatorKeyword(AstOperatorKeywordType.And, "AND");
                _keywordList[i++] = new AstOperatorKeyword(AstOperatorKeywordType.Or, "OR");
                _keywordList[i++] = new AstOperatorKeyword(AstOperatorKeywordType.Not, "NOT");
            }        
        }

        #endregion
    }
    #endregion
    //=========================================================================---
}
