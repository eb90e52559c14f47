/*
 * Implements the print service by handing a PDF path to the operating system shell. The printer
 * queries return fixed placeholder values. Printing starts the shell's "print" verb on the file
 * and logs any failure instead of throwing.
 */
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Printing
{
    public class PrintService : IPrintService
    {
        private readonly ILogger<PrintService> _logger;

        public PrintService(ILogger<PrintService> logger)
        {
            _logger = logger;
        }

        public Task<string[]> GetPrinterNames()
        {
            return Task.FromResult(Array.Empty<string>());
        }

        public Task<string> GetDefaultPrinterName()
        {
            return Task.FromResult(string.Empty);
        }

        public Task<string> GetPrinterStatus(string printerName)
        {
            return Task.FromResult("unknown");
        }

        public Task PrintToPrinter(string pdf, string printerName, int copies)
        {
            // The printer name and copy count are not used; the file goes to whatever the shell's
            // print verb does.
            Print(pdf);
            // Process.Start does not wait for the print job, so this task completes as soon as the
            // process is launched.
            return Task.CompletedTask;
        }

        public void Print(string pdf)
        {
            try
            {
                if (!File.Exists(pdf))
                {
                    _logger.LogError("File not found: {Pdf}", pdf);
                    return;
                }

                var processInfo = new ProcessStartInfo
                {
                    FileName = pdf,
                    Verb = "print", 
                    UseShellExecute = true
                };
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error printing file: {Message}", ex.Message);
            }
        }
    }
}
