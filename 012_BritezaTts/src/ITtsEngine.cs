using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts;

/// <summary>
/// A speech engine registered with TtsMngr; Info.Uid is the key voices name in EngineUid.
/// </summary>
public interface ITtsEngine : IDisposable
{
	TtsEngineInfo Info { get; }

	Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);
	ITtsVoice FactoryVoice(TtsVoiceInfo voiceInfo);

	Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);
	bool CanUninstallVoice(TtsVoiceInfo voiceInfo);
	Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);

	string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);
}
