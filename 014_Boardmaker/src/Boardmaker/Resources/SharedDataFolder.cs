/*
 * Folder names under the shared data root, used by ResourceRegistry as archive destinations and
 * deletion targets.
 */
namespace Boardmaker.Resources;

public static class SharedDataFolder
{
    public const string Creep = "Creep";
    public const string Languages = "Languages";
    public const string PredictionData = "PredictionData";
    public const string Symbols = "Symbols";
    public const string Templates = "Templates";
    public const string VoiceData = "VoiceData";
}
