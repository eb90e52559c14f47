/*
 * Opens a PDF with the system's default handler by turning its path into a file URL, with
 * backslashes made forward slashes, and starting that URL through the shell. A missing file is
 * logged and ignored, and any exception from starting is logged rather than thrown, so callers get
 * no failure signal.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Diagnostics;

namespace PelteMex.Rubicon.Pdf;

public class OpenPdfService : IOpenPdfService
{
    private readonly ILogger<OpenPdfService> _logger;
    public OpenPdfService(ILogger<OpenPdfService> logger)
    {
        _logger = logger;
    }
    public void OpenPdf(string pdf)    
    {
        try
        {
            if (!File.Exists(pdf))
            {
                _logger.LogError("File not found: {Pdf}", pdf);
                return;
            }

            // Use file:/// URL and open with default browser/viewer
            string fileUrl = @"file:///" + pdf.Replace("\\", "/");
            Process.Start(new ProcessStartInfo
            {
                FileName = fileUrl,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error opening file in browser: {Message}", ex.Message);
        }
    }
}
