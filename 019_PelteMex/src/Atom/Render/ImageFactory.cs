/*
 * Builds IImage objects from a binary reader, a named resource, a file or a byte array. Each
 * loader first detects the MIME type from the data, then DoImageLoad creates an image for that
 * type and runs a load callback on it. SVG data gets SvgAtomImage, and every other type gets an
 * instance of the type passed to Register. Register and RegisterResourceLoader must be called
 * first, because Create and the resource methods read those static fields directly. In test
 * builds, a failed load is replaced by the "Warning" resource image.
 */
using System;
using System.IO;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.Atom.Render
{
    public static class ImageFactory
    {
        /// <summary>
        /// The concrete image type, created through its parameterless constructor for every non-SVG
        /// MIME type; the last Register call wins.
        /// </summary>
        private static System.Type _imageType;
        /// <summary>
        /// Maps a resource name to a stream, or to null when the resource is absent;
        /// LoadFromResource, LoadResourceBytes and the warning fallback all use it.
        /// </summary>
        private static Func<string, Stream> _resourceLoader;

        public static ILogger Logger { get; set; }

        public static void Register<T>() where T : IImage
        {
            _imageType = typeof(T);
        }

        public static void RegisterResourceLoader(Func<string, Stream> resourceLoader)
        {
            _resourceLoader = resourceLoader;
        }

        public static bool SupportsImageUpscaling { get; set; }

        private static IImage Create(String mimeType)
        {
            // SVG images always use the SVG implementation.
            if (mimeType == MimeType.ImageSvg)
                return new SvgAtomImage();

            IImage image = (IImage)System.Activator.CreateInstance(_imageType);
            // A metafile MIME type on an implementation that reports no metafile support returns
            // null, which DoImageLoad handles like a failed load.
            return (MimeType.IsMetaFile(mimeType) && !image.SupportsMetaFiles) ? null : image;
        }

        private static IImage DoImageLoad(string mimeType, Func<IImage, bool> doLoad)
        {
            var img = Create(mimeType);
            if (img != null)
            {
                try
                {
                    // The callback returns false on failure, so the partly loaded image is
                    // disposed and not returned.
                    if (!doLoad(img))
                    {
                        img.Dispose();
                        img = null;
                    }
                }
                catch (NotSupportedException e)
                {
                    // A NotSupportedException is logged and counted as a failed load; any other
                    // exception from the callback reaches the caller.
                    Logger?.LogWarning(e, "Image type not supported. MimeType={MimeType}", mimeType);
                    img = null;
                }
            }

            // Only test builds substitute the Warning resource; in other builds a failed load
            // returns null.
            if (img == null && LWDataManager.IsTestBuild)
            {
                // Something went wrong... Default to the Warning image
                try
                {
                    // We currently do not presume to check if the FILE resource stream is
                    // a valid type that the platform can handle.
                    var resourceStream = _resourceLoader("Warning");
                    if (resourceStream == null)
                        return null;

                    // The fallback resource gets its own type check and goes through Create like
                    // any other image, including the metafile check.
                    mimeType = MediaFileSignatureHelper.GetMimeType(resourceStream, MimeTypeGroup.Image);
                    img = Create(mimeType);
                    img.InitFromResourceStream(resourceStream);
                }
                catch (Exception e)
                {
                    // Any exception while building the fallback is logged and turned into a null
                    // result.
                    Logger?.LogWarning(e, "Error displaying Warning fallback image");
                    return null;
                }
            }

            return img;
        }

        public static IImage LoadFromReader(BinaryReader reader)
        {
            return LoadFromReader(reader, out _);
        }

        /// <summary>
        /// isInvalidMetaImage is true only for metafile data, either when no image came back or
        /// when one did but reports no metafile support; a PNG that fails to load gives false.
        /// </summary>
        public static IImage LoadFromReader(BinaryReader reader, out bool isInvalidMetaImage)
        {
            // The type is detected from the reader's base stream, and the image then reads from
            // the same reader.
            string mimeType = MediaFileSignatureHelper.GetMimeType(reader.BaseStream, MimeTypeGroup.Image);
            IImage image = DoImageLoad(mimeType, image =>
            {
                return image.LoadFromReader(reader);
            });

            // isInvalidMetaImage = true if new image could not be created OR metafile was created but platform cannot load it
            isInvalidMetaImage = image == null ? MimeType.IsMetaFile(mimeType) : !image.SupportsMetaFiles && MimeType.IsMetaFile(mimeType);

            return image;
        }

        public static IImage LoadFromResource(string resourceName)
        {
            // A missing resource returns null before DoImageLoad runs, so no warning fallback is
            // tried.
            Stream resourceStream = _resourceLoader(resourceName);
            if (resourceStream == null)
                return null;

            string mimeType = MediaFileSignatureHelper.GetMimeType(resourceStream, MimeTypeGroup.Image);
            // The same stream is used for type detection and then handed to
            // InitFromResourceStream; this method does not dispose it, unlike LoadResourceBytes.
            return DoImageLoad(mimeType, image => image.InitFromResourceStream(resourceStream));
        }

        public static byte[] LoadResourceBytes(string resourceName)
        {
            // The using declarations dispose both streams when the method returns, including on
            // the early null return.
            using var resourceStream = _resourceLoader(resourceName);
            if (resourceStream == null)
                return null;

            using var ms = new MemoryStream();
            resourceStream.CopyTo(ms);
            return ms.ToArray();
        }

        public static IImage LoadFromFile(string fileName)
        {
            string mimeType = null;
            // The file is opened only to detect its type and is closed before InitFromFile opens
            // it again by name.
            using (var fs = File.OpenRead(fileName))
            {
                mimeType = MediaFileSignatureHelper.GetMimeType(fs, MimeTypeGroup.Image);
            }

            return DoImageLoad(mimeType, image => image.InitFromFile(fileName));
        }

        public static IImage LoadFromData(byte[] data)
        {
            // The same array is used for type detection and then passed to LoadFromByteArray.
            string mimeType = MediaFileSignatureHelper.GetMimeType(data, MimeTypeGroup.Image);
            return DoImageLoad(mimeType, image => image.LoadFromByteArray(data));
        }
    }
}
