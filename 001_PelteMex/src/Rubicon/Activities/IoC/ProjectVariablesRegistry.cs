/*
 * Autofac module that registers ProjectVariableInterface and a set of IVariableAccessor
 * implementations, each keyed by an AseValueType. A consumer picks the accessor for a value's type
 * with a keyed lookup instead of branching on the type. Adding a value type means adding a keyed
 * registration here; otherwise the lookup for that key finds nothing.
 */
using Autofac;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Activities.Variables;

namespace PelteMex.Rubicon.Activities.IoC;

public class ProjectVariablesRegistry : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Registered as itself with the default lifetime, so each resolve gives a new instance.
        builder.RegisterType<ProjectVariableInterface>().AsSelf();
        //Register the different variable accessors
        builder.RegisterType<TextVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Text);
        builder.RegisterType<NumberVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Number);
        builder.RegisterType<BooleanVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Boolean);
        builder.RegisterType<ListVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.List);
        builder.RegisterType<TableVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Table);
        builder.RegisterType<SymbolVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Symbol);
        // The same MediaVariableAccessor class serves both the Video key and the Audio key. Each
        // key is its own registration, so each resolves its own instance.
        builder.RegisterType<MediaVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Video);
        builder.RegisterType<MediaVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Audio);
        builder.RegisterType<FontVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Font);
        builder.RegisterType<ColorVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Color);
        builder.RegisterType<SizeVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Size);
        builder.RegisterType<PositionVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Position);
        builder.RegisterType<RectangleVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Rectangle);
        builder.RegisterType<DateTimeVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.DateTime);
        builder.RegisterType<DropListVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.DropList);
        // The Object key is bound to the default accessor, not to a type-specific one.
        builder.RegisterType<DefaultVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.Object);
    }
}
