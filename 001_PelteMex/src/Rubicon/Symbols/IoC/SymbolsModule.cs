/*
 * Autofac module for symbols whose Load registers nothing with the container.
 */
using Autofac;

namespace PelteMex.Rubicon.Symbols.IoC;

public class SymbolsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
    }
}
