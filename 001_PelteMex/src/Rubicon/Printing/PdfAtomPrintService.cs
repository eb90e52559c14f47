/*
 * Renders all pages offered by a print manager onto a fixed paper size, turns the render data into
 * PDF bytes and writes them to a timestamped file under the user data folder.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Printing
{
    public class PdfAtomPrintService : IAtomPrintService
    {
        private readonly IPdfGeneratorService _pdfGeneratorService;
        private readonly IPathConfig _pathConfig;

        public PdfAtomPrintService(
            IPdfGeneratorService pdfGeneratorService,
            IPathConfig pathConfig)
        {
            _pdfGeneratorService = pdfGeneratorService;
            _pathConfig = pathConfig;
        }

        public async Task PrintAsync(
            IAtomPrintManager printManager,
            string title,
            PrintPageScaling printPageScaling,
            bool landscape)
        {
            // 8.5*96 by 11*96 gives an 816 by 1056 tile, so PrintAllPages splits any page whose
            // content is larger into several printed pages.
            var pageSize = new PrintSize { Width = 8.5f * 96, Height = 11 * 96 };

            // Rendering uses Use mode instead of PrintAllPages' Design default, at scale 1.
            IEnumerable<PrintPageRenderData> data = await printManager.PrintAllPages(new PagePrintOptions
            {
                PaperSize = pageSize,
                PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait,
                PrintPageScaling = printPageScaling,
                PrintScale = 1
            }, PelteMex.Atom.ApplicationMode.Use);

            var pdfBytes = await _pdfGeneratorService.GeneratePdfAsync(data);

            // A null title falls back to output. WriteAllBytes replaces any existing file with the
            // same name.
            File.WriteAllBytes(GetFileName(title ?? "output"), pdfBytes);
        }

        /// <summary>
        /// Builds pdf/&lt;name without extension&gt; &lt;timestamp&gt;.pdf under the user data path
        /// and creates the pdf folder when it is missing. Example: Plant.bpf becomes Plant, a
        /// space, the timestamp and .pdf.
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
    }
}
