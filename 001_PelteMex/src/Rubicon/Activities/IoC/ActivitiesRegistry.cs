/*
 * Autofac module that binds the activity helpers and services to their interfaces. Types
 * registered without a lifetime get Autofac's default of a new instance per resolve. The state
 * store, the store updater and the UI proxy notifier are SingleInstance, so all of their consumers
 * share one object and its state.
 */
using Autofac;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Activities.Service;

namespace PelteMex.Rubicon.Activities.IoC;

public class ActivitiesRegistry : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ActivityCompactor>().As<IActivityCompactor>();
        builder.RegisterType<ActivityCreator>().As<IActivityCreator>();
        builder.RegisterType<ActivityLoader>().As<IActivityLoader>();
        // Registered as itself so that ActivityCreator's Func<ActivityManager> can resolve through
        // Autofac's automatic factory, which builds a new manager on each call.
        builder.RegisterType<ActivityManager>().AsSelf();
        builder.RegisterType<ActivityStateStore>().As<IActivityStateStore>().SingleInstance();
        builder.RegisterType<ActivityStoreUpdater>().As<IActivityStoreUpdater>().SingleInstance();
        builder.RegisterType<ActivityStoreUIProxy>().As<IActivityStoreUIProxy>();
        builder.RegisterType<ActivityStoreUIProxyNotifier>().As<IActivityStoreUIProxyNotifier>().SingleInstance();
        builder.RegisterType<ActivityTreeNodeBuilder>().As<IActivityTreeNodeBuilder>();
        builder.RegisterType<PageRecordService>().As<IPageRecordService>();
        builder.RegisterType<ProjectImporter>().As<IProjectImporter>();
        builder.RegisterType<ProjectRecordService>().As<IProjectRecordService>();
    }
}
