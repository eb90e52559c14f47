using System;
using System.Collections.Generic;

namespace PelteMex.Atom.Render
{
    /// <summary>
    /// Maps atom types to renderer types. Registering the same atom type twice throws, because
    /// Dictionary.Add rejects duplicate keys.
    /// </summary>
    public class AtomRendererFactory
    {
        private static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();

        public static void Register<TAtom, TRenderer>()
            where TAtom : Atom
            where TRenderer : IAtomRenderer<TAtom>
        {
            Renderers.Add(typeof(TAtom), typeof(TRenderer));
        }

        public static IAtomRenderer Create(Atom atom)
        {
            Type atomType = atom.GetType();

            // We walk the atom inheritance chain until we find a matching renderer for the Atom type.
            // This will never reach the end of the chain for implemented renderers, as we validate
            // that each Atom has an associated renderer when initializing it.
            while (atomType != null)
            {
                if (Renderers.TryGetValue(atomType, out Type rendererType))
                {
                    // Each renderer type needs a public constructor taking the atom.
                    return (IAtomRenderer)Activator.CreateInstance(rendererType, atom);
                }

                // Move up the inheritance chain
                atomType = atomType.BaseType;
            }

            throw new InvalidOperationException($"No renderer found for atom {atom?.GetType()?.Name}");
        }
    }
}
