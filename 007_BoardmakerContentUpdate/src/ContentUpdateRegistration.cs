using Autofac;
using Common.NetStandard.Resources;

namespace Boardmaker.ContentUpdate;

public static class ContentUpdateRegistration
{
    /// <summary>
    /// Registers the content-update services, one instance each. They are resolved with the
    /// <see cref="ContentUpdatePaths"/> and <see cref="ContentUpdateOptions"/> the host registers, its
    /// IContentUpdateHttpHandlerProvider and its loggers.
    /// </summary>
    public static void RegisterContentUpdates(this ContainerBuilder builder)
    {
        builder.RegisterType<ContentUpdatePreferenceStore>().As<IContentUpdatePreferenceStore>().SingleInstance();
        builder.RegisterType<ContentUpdateService>().As<IContentUpdateService>().SingleInstance();
        builder.RegisterType<ContentUpdateApplier>().As<IContentUpdateApplier>().SingleInstance();
        builder.RegisterType<ContentDiagnosticsProvider>().As<IContentDiagnosticsProvider>().SingleInstance();
    }
}
