/*
 * Pairs a word with an optional symbol reference and exposes that reference's identifier.
 */
using PelteMex.Atom;
using PelteMex.LWData;


namespace PelteMex.Atom
{
    public class SymbolatedTextPair
    {
        public string Word { get; set; }
        public SymbolReference SymbolRef { get; set; }
        public string SymbolID
        {
            get
            {
                // Without a reference the ID is an empty string, not null.
                if (SymbolRef != null) return SymbolRef.Identifier;
                else return "";
            }
        }

        public SymbolatedTextPair(string word, SymbolReference symbolRef)
        {
            Word = word; SymbolRef = symbolRef;
        }
    }
}
