/*
 * Turns symbol images and template thumbnails into data URL strings. Symbol images come from the
 * language manager by id. A template thumbnail is read from a cached file under the shared
 * templates path. When that file is absent, the thumbnail is extracted from the template itself
 * and written to that path, so the next call reads the file.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using ProjectSys;
using System.IO;

namespace PelteMex.Rubicon.Images
{
    [RubiconObjectProxyable]
    public class ImageLoaderInterface
    {
        private readonly IPathConfig _pathConfig;
        private readonly ILogger _logger;

        public ImageLoaderInterface(IPathConfig pathConfig, ILogger<ImageLoaderInterface> logger)
        {
            _pathConfig = pathConfig;
            _logger = logger;
        }

        public string LoadSymbolImage(string symbolId)
        {
            var image = LWDataManager.LanguageManager.GetImage(symbolId);
            return image.ToDataUrl();
        }

        /// <summary>
        /// Results keep input order, one data URL per id; an empty array yields an empty array.
        /// </summary>
        public string[] LoadSymbolImages(string[] symbolIds)
        {
            var result = new string[symbolIds.Length];
            for (int index = 0; index < symbolIds.Length; ++index)
            {
                var image = LWDataManager.LanguageManager.GetImage(symbolIds[index]);
                result[index] = image.ToDataUrl();
            }

            return result;
        }

        /// <summary>
        /// Returns null when neither the cached thumbnail nor the template file exists, or when any
        /// step throws, because every exception is caught, logged as a warning and swallowed.
        /// </summary>
        public string? LoadTemplateThumbnail(string templatePath, string thumbnailPath)
        {
            try
            {
                string thumbnailFullPath = Path.Combine(_pathConfig.SharedTemplatesPath, thumbnailPath);
                if (File.Exists(thumbnailFullPath))
                    return File.ReadAllBytes(thumbnailFullPath).ToImageDataUrl();

                // not uploaded/downloaded => no thumbnail
                string templateFullPath = Path.Combine(_pathConfig.SharedTemplatesPath, templatePath);
                if (!File.Exists(templateFullPath))
                {
                    _logger.LogDebug($"{nameof(LoadTemplateThumbnail)}: Template not available/downloaded: {{Template}}", templateFullPath);
                    return null;
                }

                // The manager is disposed when the try block ends, after the raw thumbnail bytes
                // have been read.
                using var mpsManager = new MpsManager(_logger);
                mpsManager.OpenForProjectPropertiesReadOnly(templateFullPath);
                byte[] rawThumbnail = mpsManager.RootProject.LoadFallbackThumbnailRaw();

                // Creates the thumbnail's folder first so that writing the cache file does not
                // fail on a missing directory.
                Directory.CreateDirectory(Directory.GetParent(thumbnailFullPath).FullName);
                File.WriteAllBytes(thumbnailFullPath, rawThumbnail);

                return rawThumbnail.ToImageDataUrl();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"{nameof(LoadTemplateThumbnail)} failed.");
                return null;
            }
        }
    }
}
