/*
 * Prints a whole project or a single atom straight to a PDF file, with no dialog. Both paths build
 * options with no paper size, so pages are rendered whole rather than tiled. The render data goes
 * to the PDF generator with JPEG compression, and the bytes are written to a timestamped file in
 * the pdf folder under the user data path. Failures in PDF generation or writing are logged with
 * context and rethrown.
 */
using Microsoft.Extensions.Logging;
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using DataManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;


namespace PelteMex.Rubicon.Printing
{
    public class PdfScriptAtomPrinter : IScriptAtomPrinter
    {
        private const float AtomPrintScale = 1f;
        private const bool PrintAsJpeg = true;
        private readonly IPathConfig _pathConfig;
        private readonly ITextMeasurementService _textMeasurementService;
        private readonly IPdfGeneratorService _pdfGeneratorService;
        private readonly AtomPrintDataGenerator _printDataGenerator;
        private readonly ILogger<PdfScriptAtomPrinter> _logger;

        public PdfScriptAtomPrinter(
            IPathConfig pathConfig,
            ITextMeasurementService textMeasurementService,
            IPdfGeneratorService pdfGeneratorService,
            AtomPrintDataGenerator printDataGenerator,
            ILogger<PdfScriptAtomPrinter> logger)
        {
            _pathConfig = pathConfig;
            _textMeasurementService = textMeasurementService;
            _pdfGeneratorService = pdfGeneratorService;
            _printDataGenerator = printDataGenerator;
            _logger = logger;
        }

        /// <summary>
        /// The file name is fixed from the project name before rendering starts. The page manager
        /// is built without an OpenPageManager, and PrintAllPages runs in its default Design mode.
        /// </summary>
        async Task IScriptAtomPrinter.PrintProject(AtomContext context, IAppMngr appMngr, MpsProject project, PrintType printType, bool landscape)
        {
            var fileName = GetFileName(project.Name);

            var printManager = new PagePrintManager(
                appMngr,
                context.MainWindow.MainWindowHost,
                (MpsManager)project.DataManager,
                null,
                _textMeasurementService,
                _printDataGenerator);

            // Rendering sits outside the try block, so its errors reach the caller without being
            // logged here.
            IEnumerable<PrintPageRenderData> data = await printManager.PrintAllPages(GeneratePrintOptions());

            try
            {
                var pdfBytes = await _pdfGeneratorService.GeneratePdfAsync(data, useJpegCompression: true);

                File.WriteAllBytes(fileName, pdfBytes);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error printing project {ProjectName} to PDF.", project.Name);
                // throw; rethrows the same exception, with its stack trace intact, after logging.
                throw;
            }
        }

        /// <summary>
        /// Renders only the given atom, as one page, and names the file after the root project of
        /// the atom's host.
        /// </summary>
        async Task IScriptAtomPrinter.PrintAtom(IAppMngr appMngr, Atom.Atom atomToPrint, PrintType printType, bool landscape)
        {
            var fileName = GetFileName(atomToPrint.MainWindowHost.ProjectManager.RootProject.Name);

            var renderData = _printDataGenerator.GeneratePrintData("",atomToPrint, GeneratePrintOptions());
            try
            {
                var pdfBytes = await _pdfGeneratorService.GeneratePdfAsync(new List<PrintPageRenderData>() { renderData }, useJpegCompression: true);

                File.WriteAllBytes(fileName, pdfBytes);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error printing atom to PDF.");
                throw;
            }
        }

        /// <summary>
        /// Same naming rule as PdfAtomPrintService: pdf folder under the user data path, name
        /// without extension, a space, a timestamp, then .pdf. The folder is created if missing.
        /// </summary>
        private string GetFileName(string name)
        {
            string fileName = Path.Combine(_pathConfig.UserDataPath, "pdf",
                Path.GetFileNameWithoutExtension(name) + " " +
                DateTime.Now.ToString("yyyy-MM-dd hh-mm-ss") +
                ".pdf");

            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            return fileName;
        }

        /// <summary>
        /// PaperSize stays null, so PagePrintManager.GetPrintablePages skips tiling and returns
        /// each page once. Orientation is left per page and scaling at actual size.
        /// </summary>
        private PagePrintOptions GeneratePrintOptions()
        {
            return new PagePrintOptions
            {
                PrintScale = AtomPrintScale,
                PaperSize = null,
                PrintPageScaling = PrintPageScaling.Actual,
                PageOrientation = PageOrientation.PerPage
            };
        }
    }
}
