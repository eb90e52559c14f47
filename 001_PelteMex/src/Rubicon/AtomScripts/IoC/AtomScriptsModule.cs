/*
 * Registers the script services with Autofac. Each converter is keyed by the AST node type it
 * handles, so the converters' keyed indexes can dispatch to one another.
 */
using Autofac;
using PelteMex.AseActionCommon;
using PelteMex.AseActions;
using PelteMex.AseCore.Ast;
using PelteMex.LWData;
using PelteMex.Rubicon.AtomScripts.Converters;

namespace PelteMex.Rubicon.AtomScripts.IoC
{
    internal class AtomScriptsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AtomScriptInterface>();

            builder.RegisterType<RubiconActionStore>().As<IActionStore>();

            // The power-user flag is read once, when this module loads, and that value is passed
            // to every AseActionManager the container builds.
            builder.RegisterType<AseActionManager>()
                .AsSelf()
                .WithParameter("isPowerUser", LWDataManager.IsPowerUser);

            builder.RegisterType<LiteralConverter>().Keyed<IScriptConverter>(AstType.Literal);
            builder.RegisterType<VariableConverter>().Keyed<IScriptConverter>(AstType.Variable);
            builder.RegisterType<AssignmentConverter>().Keyed<IScriptConverter>(AstType.Assignment);
            builder.RegisterType<FunctionConverter>().Keyed<IScriptConverter>(AstType.Function);
        }
    }
}
