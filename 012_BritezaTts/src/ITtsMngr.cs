/*
 * Contract for a registry of speech engines that collects their voices, matches a requested voice
 * to an available one, and routes voice creation, preview text, install and uninstall to the
 * engine that owns a voice. TtsMngr implements it by looking engines up by uid and raising
 * VoiceInstalled or VoiceUninstalled only after the engine reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts;

public interface ITtsMngr
{
	event EventHandler<TtsVoiceInfo> VoiceInstalled;
	event EventHandler<TtsVoiceInfo> VoiceUninstalled;

	bool RegisterEngine(ITtsEngine engine);
	bool UnregisterEngine(ITtsEngine engine);

	ITtsEngine GetEngine(string engineUid);
	IReadOnlyList<TtsEngineInfo> GetEngines();

	Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);
	Task<TtsVoiceInfo> GetVoiceAsync(TtsVoiceInfo requestedInfo, bool findClosetIfNoDirectMatch, CancellationToken cancellationToken);

	TtsVoiceInfo FindBestMatchingVoice(TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices);

	string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);

	ITtsVoice FactoryVoice(TtsVoiceInfo voiceInfo);

	bool CanUninstallVoice(TtsVoiceInfo voiceInfo);
	Task<TtsVoiceInfo> InstallVoiceAsync(string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);
	Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);
}
