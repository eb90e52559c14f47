/*
 * Contract for a media player tied to an atom. It covers transport, volume and position control,
 * error reporting, and load and completion events that carry the media id.
 */
using PelteMex.Atom;

namespace PelteMex.AtlasCore.NetStandard.Media;

public interface IVideoPlayerCommander
{
	PelteMex.Atom.Atom AtomOwner { get; }

	event MediaPlayerEventHandler ItemLoaded;
	event MediaPlayerEventHandler ItemCompleted;

	string CurrentUri { get; }
	bool AudioOnly { get; }

	bool Muted { get; }

	bool Repeat { get; set; }

	string LastErrorMsg { get;  }
	int LastErrorCode { get; }

	bool VideoVisible { get; set; }

	bool AudioMute(bool bMute);
	bool AudioVol(int vol);
	bool VolumeDown();
	bool VolumeUp();

	int GetVolume();

	bool Play();
	bool Pause();
	bool JumpForward();
	bool JumpReverse();
	bool Stop();
	long GetPosition();
	long GetDuration();
	bool SetPosition(long pos);
	bool Restart();
	PlayerState GetState();
	IPlayerStatus GetPlayerStatus();
	bool Preload(string item, bool repeat);
	bool Unload();


    /// <summary>
    /// Public methods paired by name with ItemLoaded and ItemCompleted; they take only a string,
    /// whereas the event handlers also receive the player.
    /// </summary>
    void OnItemLoaded(string eventArgs);

    void OnItemCompleted(string eventArgs);
}
