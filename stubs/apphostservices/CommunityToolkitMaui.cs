// Stands in for the CommunityToolkit.Maui package (not served here): the members that 010 and 011
// call. UseMauiCommunityToolkit registers nothing, because nothing else of the toolkit is used.
// FileSaver has no dialog to show on this host: it saves to the file that the dialog proposes (the
// given name in the given folder, or in the user's documents folder), as the dialog does when the
// user accepts the proposal, and reports that path.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default);
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;
    }

    public static class FileSaver
    {
        public static IFileSaver Default { get; } = new ProposedFileSaver();

        private sealed class ProposedFileSaver : IFileSaver
        {
            public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default) =>
                SaveAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), fileName, stream, cancellationToken);

            public async Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default)
            {
                try
                {
                    var path = Path.GetFullPath(Path.Combine(initialPath, fileName));
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    await using var file = File.Create(path);
                    await stream.CopyToAsync(file, cancellationToken);
                    return new FileSaverResult(path, null);
                }
                catch (Exception ex)
                {
                    return new FileSaverResult(null, ex);
                }
            }
        }
    }
}
