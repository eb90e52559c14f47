using Autofac;

namespace PelteMex.Rubicon.Infrastructure.IoC;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// Key of the flag in the builder's properties, which the built container keeps
    /// (IComponentContext.ComponentRegistry.Properties).
    /// </summary>
    public const string IsInTestBuildKey = "IsInTestBuild";

    /// <summary>
    /// Records whether the app is a test build, for the start to pass to AppMngr.InitializeAsync.
    /// </summary>
    public static ContainerBuilder SetIsInTestBuild(this ContainerBuilder builder, bool isInTestBuild)
    {
        builder.Properties[IsInTestBuildKey] = isInTestBuild;
        return builder;
    }
}
