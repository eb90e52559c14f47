/*
 * Each OpenPdf call writes an informational log line and then passes the same argument to the
 * injected platform implementation.
 */
using PelteMex.Rubicon.Pdf;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// Rubicon-proxyable wrapper around the platform-specific <see cref="IOpenPdfService"/>.
    /// </summary>
    [RubiconObjectProxyable]
    public class OpenPdfService : IOpenPdfService
    {
        private readonly IOpenPdfService _openPdfService;
        private readonly ILogger<OpenPdfService> _logger;

        public OpenPdfService(IOpenPdfService openPdfService, ILogger<OpenPdfService> logger)
        {
            _openPdfService = openPdfService;
            _logger = logger;
        }

        public void OpenPdf(string pdf)
        {
            // Only a fixed message is logged; the pdf argument itself never reaches the log.
            _logger.LogInformation("Opening PDF");
            _openPdfService.OpenPdf(pdf);
        }
    }
}
