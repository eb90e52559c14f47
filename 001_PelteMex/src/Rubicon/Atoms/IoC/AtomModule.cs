/*
 * An Autofac module that registers AtomLookup as IAtomLookup with Autofac's default per-dependency
 * lifetime.
 */
using Autofac;

namespace PelteMex.Rubicon.Atoms.IoC;

class AtomModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AtomLookup>().As<IAtomLookup>();
    }
}
