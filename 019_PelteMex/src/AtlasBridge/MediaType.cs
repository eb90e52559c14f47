/*
 * Media kinds: symbol, image, video, sound, data and recording.
 */
namespace AtlasBridge
{
    public enum MediaType
    {
        Symbol,
        Image,
        Video,
        Sound,
        Data,
        Recording
    }
}
