/*
 * Pairs one atom with one capability so both can be passed around together.
 */
namespace PelteMex.Atom
{
    public class AtomCapabilityItem
    {
        public Atom Atom;
        public Capability Capability;

        public AtomCapabilityItem(Atom atom, Capability capability)
        {
            Atom = atom;
            Capability = capability;
        }
    }
}
