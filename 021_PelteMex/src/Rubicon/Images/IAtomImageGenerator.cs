/*
 * Contract that turns one atom, at a given scale, into encoded image bytes, optionally as JPEG.
 */
namespace PelteMex.Rubicon.Images;

public interface IAtomImageGenerator
{
    byte[] GenerateImage(PelteMex.Atom.Atom atom, float scale, bool useJpegCompression);
}
