using Microsoft.Extensions.Logging;

namespace Briteza.Tts;

public sealed partial class PipeAudioStreamDelegate
{
	/// <summary>
	/// Cancellation callback: tears the stream down as Dispose does, releasing any waiting thread.
	/// </summary>
	private void DisposeInternal()
	{
		_logger.LogTrace("Cancellation requested; disposing PipeAudioStreamDelegate.");
		Dispose();
	}
}
