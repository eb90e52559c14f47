using System.Collections.Generic;

namespace PelteMex.AseActions
{
    /// <summary>
    /// Holds the primary action and its overloads; OverLoads starts empty and is never null after
    /// construction.
    /// </summary>
    public class AseActionGroup
    {
        public AseAction Action;//actual action
        public List<AseAction> OverLoads;//shadows of main action      

        public AseActionGroup()
        {
            OverLoads = new List<AseAction>();
        }
    }
}
