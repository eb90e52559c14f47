/*
 * Immutable pairing of a voice path with its path type.
 */
namespace Briteza.Tts;

public class VoicePath(string path, VoicePathType type)
{
	public string Path { get; } = path;
	public VoicePathType Type { get; } = type;
}
