/*
 * Holds a single shared long constant, MaxPixels, set to 2^25.
 */
namespace PelteMex.Rubicon.ActivityConverter.Internal;

internal static class ImageLimits
{
    public const long MaxPixels = 33554432L;
}
