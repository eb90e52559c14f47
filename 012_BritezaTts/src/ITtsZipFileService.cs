using System.Threading;

namespace Briteza.Tts;

/// <summary>
/// Extracts a voice archive into a folder, reporting progress to the callback (which may be null).
/// </summary>
public interface ITtsZipFileService
{
	void ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback);
}
