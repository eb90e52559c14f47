using Autofac;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.Activities.Variables;

namespace PelteMex.Rubicon.Activities.IoC;

/// <summary>
/// This module registers variable accessors, each keyed by the AseValueType it handles.
/// </summary>
public class ProjectVariablesRegistry : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Accessors are resolved by value type, so a type with no registration here has no
        // accessor.
        builder.RegisterType<ProjectVariableInterface>().AsSelf();
        //Register the different variable accessors
        builder.RegisterType<TextVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.TEXT);
        builder.RegisterType<NumberVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.NUMBER);
        builder.RegisterType<BooleanVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.BOOLEAN);
        builder.RegisterType<ListVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.LIST);
        builder.RegisterType<TableVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.TABLE);
        builder.RegisterType<SymbolVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.SYMBOL);
        // One accessor type serves both image and sound values.
        builder.RegisterType<MediaVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.IMAGE);
        builder.RegisterType<MediaVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.SOUND);
        builder.RegisterType<FontVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.FONT);
        builder.RegisterType<ColorVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.COLOR);
        builder.RegisterType<SizeVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.SIZE);
        builder.RegisterType<PositionVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.POSITION);
        builder.RegisterType<RectangleVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.RECTANGLE);
        builder.RegisterType<DateTimeVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.DATETIME);
        builder.RegisterType<DropListVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.DROP_LIST);
        // Function values use the default accessor.
        builder.RegisterType<DefaultVariableAccessor>().Keyed<IVariableAccessor>(AseValueType.FUNCTION);
    }
}
