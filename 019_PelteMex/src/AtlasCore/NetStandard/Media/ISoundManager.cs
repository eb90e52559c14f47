/*
 * Contract for sound capture and output: recording to a byte array, text-to-speech, audio cues,
 * and playback of cached or raw sounds. Speech and audio cues each have their own voice, rate and
 * volume settings.
 */
using PelteMex.Core;
using ProjectSys;

namespace PelteMex.AtlasCore.NetStandard.Media;

public interface ISoundManager
{
	/// <summary>
	/// Pairs with EndAudioRecording, which returns the captured audio as bytes.
	/// </summary>
	bool StartAudioRecording();
	byte[] EndAudioRecording();
	void SpeakText(MpsMediaCacheManager mngr, string text);
	void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback);
	void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots);
	void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback);

	void SpeakAudioCue(string text);
	void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback);

	bool PlaySound(MpsMediaCacheManager mngr, string soundId);
	/// <summary>
	/// Adds a queue flag and a SoundFinishedCallback; the shorter overload takes neither.
	/// </summary>
	bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback);
	bool PlaySound(byte[] buffer);


	string TTSVoice { get; set; }
	int TTSRate { get; set; }
	int TTSVolume { get; set; }

	string AudioCueVoice { get; set; }
	int AudioCueRate { get; set; }
	int AudioCueVolume { get; set; }

	void Halt();
	void StartAudioService();
	void SuspendManager();
	void HaltAllSounds();
	void ResumeManager();

	bool IsPlaying();
	bool IsPlayingAudioCue();
}
