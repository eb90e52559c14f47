namespace Briteza.Tts;

/// <summary>
/// This is the single sink engines write through. Messages are plain strings with no level.
/// </summary>
public interface ITtsLogger
{
	void Log(string message);
}
