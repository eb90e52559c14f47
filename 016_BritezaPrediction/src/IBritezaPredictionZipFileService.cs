/*
 * Extraction contract: unpack a zip into a folder, cancellable, returning a sequence of strings.
 */
using System.Collections.Generic;
using System.Threading;

namespace Briteza.Prediction
{
	public interface IBritezaPredictionZipFileService
	{
		IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken);
	}
}
