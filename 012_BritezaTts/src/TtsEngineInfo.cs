/*
 * Mutable engine description; Uid is the key TtsMngr matches ordinally to find an engine.
 */
namespace Briteza.Tts;

public class TtsEngineInfo
{
	public string DisplayName { get; set; }
	public string Manufacturer { get; set; }
	public string Name { get; set; }
	public string Version { get; set; }
	public string Uid { get; set; }
	public object Tag { get; set; }
}
