/*
 * Registers the app manager services with Autofac, each as a single instance. DesignManager,
 * TemplateCache and the script engine's function table are not built separately; each one is read
 * from the resolved AppMngr singleton. Once the container is built, a callback links the symbol
 * download service into the query symbol service, sets the launcher service provider and injects
 * several services into the app UI.
 */
using Autofac;
using PelteMex.AppManager;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.ContentUpdate;
using PelteMex.Rubicon.Rubicon;
using CoreMessageBoxService = global::AtlasCore.Refactor.RubiconRefactorInterfaces.IMessageBoxService;

namespace PelteMex.Rubicon.AppManager.IoC
{
    public class AppManagerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AppManagerUI>().AsSelf().As<IAppManagerUI>().SingleInstance();
            builder.RegisterType<AppMngr>().AsSelf().As<IAppMngr>().SingleInstance();
            // The lambda runs once and its result is cached. If AppMngr later replaces
            // DesignManager, the container still hands out the first value.
            builder.Register(ctx => ctx.Resolve<AppMngr>().DesignManager).AsSelf().SingleInstance();
            builder.Register(ctx => ctx.Resolve<AppMngr>().TemplateCache).AsSelf().SingleInstance();
            // The table is also registered as IAseFunctionInfoStore, so consumers of that
            // interface get the same table.
            builder.Register(ctx => ctx.Resolve<AppMngr>().ScriptEngine.FunctionTable).AsSelf().As<IAseFunctionInfoStore>().SingleInstance();
            builder.RegisterType<ContentUpdateUIProxyNotifier>().AsSelf().SingleInstance();
            builder.RegisterType<Infrastructure.SymbolDownloadService>().AsSelf().SingleInstance();

            // Build callbacks run after the container is built, when every registration can be
            // resolved. These links are set here rather than through constructor parameters.
            builder.RegisterBuildCallback(container => {
                Rubicon.IQuerySymbolService querySymbolService = container.Resolve<Rubicon.IQuerySymbolService>();
                Infrastructure.SymbolDownloadService symbolDownloadService = container.Resolve<Infrastructure.SymbolDownloadService>();
                querySymbolService.InjectServices(symbolDownloadService);
                // Next, AppMngr's AppUI is cast to the registration interface, which throws
                // InvalidCastException if AppUI does not implement it. Each InjectServices call
                // returns an object that takes the next call, so the five services are injected in
                // order.
                LauncherServiceProvider.SetInstance(container.Resolve<ILauncherService>());
                ((AppManagerUI.IAppManagerUiRegistration)container.Resolve<AppMngr>().AppUI)
                    .InjectServices(container.Resolve<CoreMessageBoxService>())
                    .InjectServices(container.Resolve<IPathConfig>())
                    .InjectServices(container.Resolve<IQuerySymbolService>())
                    .InjectServices(container.Resolve<IQueryPageService>())
                    .InjectServices(container.Resolve<IQueryFileService>());
            });
        }
    }
}
