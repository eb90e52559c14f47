/*
 * Empty abstract base type whose protected constructor lets subclasses be constructed; it adds no
 * state.
 */
namespace PelteMex.Core
{
    public abstract class AtomDcState
    {
        protected AtomDcState() { }
    }
}
