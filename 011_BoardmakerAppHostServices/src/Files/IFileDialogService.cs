/*
 * Two file dialog contracts: one shows open and save dialogs, and one is a platform implementation
 * whose FileSaver receives a suggested file name.
 */
namespace Boardmaker.AppHostServices.Files
{
    public interface IFileDialogService
    {
        Task<string[]> ShowFileOpenDialog(FileDialogOptions options);
        Task<string> ShowFileSaveDialog(FileDialogOptions options);
    }

    public interface IFileDialogImplementation
    {
        Task<string[]> FilePicker(FileDialogOptions options);
        Task<string> FileSaver(FileDialogOptions options, string defaultName);
    }
}
