using System.Collections.Generic;

namespace Briteza.Tts;

/// <summary>
/// Immutable and Mutable are the same kinds as ApplicationReadOnly and InstallReadWrite.
/// </summary>
public enum VoicePathType
{
	ApplicationReadOnly,
	InstallAndDeviceReadOnly,
	InstallReadWrite,
	Immutable = ApplicationReadOnly,
	Mutable = InstallReadWrite,
}

public interface ITtsVoicePathProvider
{
	IEnumerable<VoicePath> GetVoicePaths();
}
