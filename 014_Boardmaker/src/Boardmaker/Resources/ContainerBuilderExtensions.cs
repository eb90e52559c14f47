/*
 * Registers the archive extraction service and its MAUI-asset resource provider with Autofac, each
 * as a single shared instance.
 */
using Autofac;
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;
using Boardmaker.Resources.Services;

namespace Boardmaker.Resources;

public static class ContainerBuilderExtensions
{
    public static void RegisterResourcesProject(this ContainerBuilder builder, int devServerPort, bool includeAuthoringArchives = true)
    {
        // A factory lambda is used because the plain bool flag can't be resolved from the
        // container.
        builder.Register<ArchivesManager>(ctx => new ArchivesManager(
                ctx.Resolve<IResourceProvider>(),
                ctx.Resolve<ILogger<ArchivesManager>>(),
                includeAuthoringArchives))
            .As<IArchivesManager>()
            .SingleInstance();

        builder.RegisterType<MauiAssetResourceProvider>()
            .As<IResourceProvider>()
            .SingleInstance();
    }
}
