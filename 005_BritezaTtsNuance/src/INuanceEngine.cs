namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// The Nuance (Cerence) speech engine.
    /// </summary>
    public interface INuanceEngine : ITtsEngine
    {
    }
}
