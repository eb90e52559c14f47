/*
 * Value kinds used by Rubicon scripts; members take the default values 0 through 6.
 */
namespace PelteMex.Rubicon.AtomScripts
{
    public enum RubiconValueType
    {
        String,
        Boolean,
        Number,
        Variable,
        Atom,
        Expression,
        Function,
    }
}
