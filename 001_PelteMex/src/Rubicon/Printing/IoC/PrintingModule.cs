using Autofac;
using PelteMex.AppManager;
using AtlasCore.Refactor.AppManager;

namespace PelteMex.Rubicon.Printing.IoC;

/// <summary>
/// Autofac module that registers the printing services; the shared print service falls back to a
/// null implementation when no platform registers one.
/// </summary>
public class PrintingModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<PagePrintManager>()
            .AsSelf();

        // Each resolve builds a new instance, since no lifetime scope is given.
        builder.RegisterType<PrintDialogScriptAtomPrinter>().As<IScriptAtomPrinter>();
        builder.RegisterType<MessageWindowPrinter>().As<IMessageWindowPrinter>();

        builder.RegisterType<AtomPrintDataGenerator>().As<AtomPrintDataGenerator>();

        // Register a null implementation of IAtomPrintService, this can be overwritten by the
        // platform specific to give a real implementation...
        builder
            .RegisterType<NullAtomPrintService>()
            .As<IAtomPrintService>()
            .IfNotRegistered(typeof(IAtomPrintService));

        // Wait until the container is finished building so we can register our MessageWindowPrinter factory.
        builder.RegisterBuildCallback(container =>
        {
            // The factory closes over the built container, so printers resolved through it come
            // from the root scope.
            MessageWindowPrinterFactory.Register(() => container.Resolve<IMessageWindowPrinter>());
        });
    }
}
