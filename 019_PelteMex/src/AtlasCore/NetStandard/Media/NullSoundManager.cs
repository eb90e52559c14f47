using PelteMex.Core;
using ProjectSys;

namespace PelteMex.AtlasCore.NetStandard.Media;

/// <summary>
/// Sound manager that makes no sound, used while a page is printed: speech and sounds end at
/// once (their finished callbacks run straight away, so scripts waiting on them go on) and
/// nothing is recorded.
/// </summary>
public class NullSoundManager : ISoundManager
{
	public bool StartAudioRecording() => false;

	public byte[] EndAudioRecording() => System.Array.Empty<byte>();

	public void SpeakText(MpsMediaCacheManager mngr, string text)
	{
	}

	public void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback) => finishedCallback?.Invoke();

	public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots)
	{
	}

	public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback) => finishedCallback?.Invoke();

	public void SpeakAudioCue(string text)
	{
	}

	public void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback) => finishedCallback?.Invoke();

	public bool PlaySound(MpsMediaCacheManager mngr, string soundId) => false;

	public bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
	{
		finishedCallback?.Invoke();
		return false;
	}

	public bool PlaySound(byte[] buffer) => false;

	public string TTSVoice { get; set; }
	public int TTSRate { get; set; }
	public int TTSVolume { get; set; }

	public string AudioCueVoice { get; set; }
	public int AudioCueRate { get; set; }
	public int AudioCueVolume { get; set; }

	public void Halt()
	{
	}

	public void StartAudioService()
	{
	}

	public void SuspendManager()
	{
	}

	public void HaltAllSounds()
	{
	}

	public void ResumeManager()
	{
	}

	public bool IsPlaying() => false;

	public bool IsPlayingAudioCue() => false;
}
