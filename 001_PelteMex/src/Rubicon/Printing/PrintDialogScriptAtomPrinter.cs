/*
 * Prints a project or a single atom through an injected IAtomPrintService. It picks the print
 * manager: a PagePrintManager over the project's pages, or an AtomPrintManager for one atom. It
 * then derives a title, maps the script's PrintType to page scaling and passes everything on. The
 * returned task is the service's own; nothing is awaited here.
 */
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    public class PrintDialogScriptAtomPrinter : IScriptAtomPrinter
    {
        private readonly IAtomPrintService _printService;
        private readonly IAtomLookup _atomLookup;
        private readonly AtomPrintDataGenerator _atomPrintDataGenerator;
        private readonly ITextMeasurementService _textMeasurementService;

        public PrintDialogScriptAtomPrinter(
            IAtomPrintService printService,
            IAtomLookup atomLookup,
            AtomPrintDataGenerator atomPrintDataGenerator,
            ITextMeasurementService textMeasurementService)
        {
            _printService = printService;
            _atomLookup = atomLookup;
            _atomPrintDataGenerator = atomPrintDataGenerator;
            _textMeasurementService = textMeasurementService;
        }

        /// <summary>
        /// The page manager is built without an OpenPageManager, and the title is the project name
        /// with any .bpf extension removed.
        /// </summary>
        public Task PrintProject(AtomContext context, IAppMngr appMngr, MpsProject project, PrintType printType, bool landscape)
        {
            var printManager = new PagePrintManager(
                appMngr,
                context.MainWindow.MainWindowHost,
                (MpsManager)project.DataManager,
                null,
                _textMeasurementService,
                _atomPrintDataGenerator);
            
            return _printService.PrintAsync(printManager,
                GetProjectName(project),
                ConvertPrintTypeToPageScaling(printType), 
                landscape);
        }

        public Task PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape)
        {
            // AtomPrintManager receives only the atom's UniqueId and the atom lookup, not the atom
            // itself.
            var printManager = new AtomPrintManager(atomToPrint.UniqueId, _atomLookup, _atomPrintDataGenerator);
            return _printService.PrintAsync(printManager,
                GetPrintTitle(atomToPrint), 
                ConvertPrintTypeToPageScaling(printType),
                landscape);
        }

        /// <summary>
        /// Uses the atom's own name if set. Otherwise, for a main window with a current page, it
        /// uses that page's title, found by the same rule. Otherwise it uses the root project name.
        /// Example: an unnamed main window showing a page named Pumps gives Pumps.
        /// </summary>
        private static string GetPrintTitle(Atom.Atom atomToPrint)
        {
            if (!string.IsNullOrEmpty(atomToPrint.Name))
            {
                return atomToPrint.Name;
            }
            else if (atomToPrint is MainWindow mainWindow && mainWindow.CurrentPage != null)
            {
                return GetPrintTitle(mainWindow.CurrentPage);
            }
            else
            {
                return GetProjectName(atomToPrint.MainWindow.MainWindowHost.ProjectManager.RootProject);
            }
        }

        /// <summary>
        /// Returns the project name without a trailing .bpf extension.
        /// </summary>
        private static string GetProjectName(MpsProject project)
        {
            // Example: Plant.BPF gives Plant because the comparison ignores case, while Plant.txt
            // is returned as it is.
            var extension = Path.GetExtension(project.Name);
            if (extension != null && extension.Equals(".bpf", StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFileNameWithoutExtension(project.Name);
            }

            return project.Name;
        }

        private PrintPageScaling ConvertPrintTypeToPageScaling(PrintType printType)
        {
            // Any PrintType not listed falls back to actual size.
            return printType switch
            {
                PrintType.Normal => PrintPageScaling.Actual,
                PrintType.Fit => PrintPageScaling.Fit,
                PrintType.Center => PrintPageScaling.Center,
                _ => PrintPageScaling.Actual
            };
        }
    }
}
