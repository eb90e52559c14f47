/*
 * Holds named script variables grouped into sets keyed by record ID. Both collections expose their
 * dictionary values only through lookup and enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
    public class MpsUserVariable
    {
        public string Name;
        public AseVariable Variable;
        public MpsUserVariable()
        {
        }
    }

    public class MpsUserVariableSet : IEnumerable<MpsUserVariable>
    {
        private Dictionary<string, MpsUserVariable> _variables;

        public MpsUserVariable this[string varName]
        {
            // Throws KeyNotFoundException for an unknown name; TryGetValue is the form that does
            // not throw.
            get { return _variables[varName]; }
        }

        public bool TryGetValue(string varName, out MpsUserVariable sharedVariable)
        {
            return _variables.TryGetValue(varName, out sharedVariable);
        }

        public IEnumerator<MpsUserVariable> GetEnumerator()
        {
            // Yields values in the dictionary's enumeration order.
            foreach(var kvp in _variables)
            {
                yield return kvp.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MpsUserDataStore : IEnumerable<MpsUserVariableSet>
    {
        Dictionary<int, MpsUserVariableSet> _variableSets;

        public MpsUserVariableSet this[int recordID]
        {
            // An unknown record ID yields null rather than throwing.
            get
            {
                MpsUserVariableSet set;
                if(_variableSets.TryGetValue(recordID, out set) == true)
                {
                    return set;
                }

                return null;
            }
        }

        public IEnumerator<MpsUserVariableSet> GetEnumerator()
        {
            foreach (var kvp in _variableSets)
            {
                yield return kvp.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
