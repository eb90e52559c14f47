namespace PelteMex.Rubicon.Printing;

/// <summary>
/// Every method takes the PDF as a base64 string, not raw bytes. The async members let printer
/// discovery and status queries run without blocking the caller.
/// </summary>
public interface IPrintService
{
    /// <summary>
    /// Prints a pdf
    /// </summary>
    /// <param name="pdf">base64 string</param>
    void Print(string pdf);

    /// <summary>
    /// Gets the printer names
    /// </summary>
    /// <returns>collection of names as strings</returns>
    Task<string[]> GetPrinterNames();

    /// <summary>
    /// Gets the default printer name
    /// </summary>
    /// <returns>the name of the default printer</returns>
    Task<string> GetDefaultPrinterName();

    /// <summary>
    /// Prints the given pdf to the selected printer
    /// </summary>
    /// <param name="pdf">base64 string</param>
    /// <param name="printerName">the printer to print to - should not be null</param>
    /// <param name="copies">the number of copies to print - always greater than zero</param>
    Task PrintToPrinter(string pdf, string printerName, int copies);

    /// <summary>
    /// Gets the status for the specified printer
    /// </summary>
    /// <param name="printerName"></param>
    /// <returns>string representing the status of the printer</returns>
    Task<string> GetPrinterStatus(string printerName);
}
