/*
 * Opens a PDF identified by the given string.
 */
namespace PelteMex.Rubicon.Pdf;

public interface IOpenPdfService
{
	void OpenPdf(string pdf);
}
