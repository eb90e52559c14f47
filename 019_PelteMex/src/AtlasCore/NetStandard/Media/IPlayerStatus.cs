/*
 * Read-only view of a player: state, volume, duration, position, mute, repeat and playback URI.
 */
namespace PelteMex.AtlasCore.NetStandard.Media;

public interface IPlayerStatus
{
	PlayerState PlayerState { get; }
	int Volume { get; }
	long Duration { get; }
	long Position { get; }
	bool Muted { get; }
	bool Repeat { get; }
	string PlaybackUri { get; }
}
