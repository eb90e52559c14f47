/*
 * Contract for one playable file: preload, transport controls returning success flags, and
 * position, duration and state queries.
 */
namespace PelteMex.AtlasCore.NetStandard.Media;

public interface IPlayListItem
{
	string FileName { get; }
	bool Preload();
	bool Play();
	bool Pause();
	bool Stop();
	bool Restart();
	long GetDuration();
	long GetPosition();
	bool SetPosition(long pos);
	PlayerState GetState();
}
