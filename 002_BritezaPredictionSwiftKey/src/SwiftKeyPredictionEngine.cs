using System;
using System.Collections.Generic;
using System.IO;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey.Interop;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Interface to SwiftKey Word Prediction API.
    /// </summary>
    public class SwiftKeyPredictionEngine: IPredictionEngine
    {
        /// <summary>
        /// Null is allowed; every log call uses a null-conditional.
        /// </summary>
        private IBritezaPredictionLogger _logger;
        private IBritezaPredictionZipFileService _zipFileService;
        /// <summary>
        /// Public so other code may read the paths given to new predictors and HasLanguage.
        /// </summary>
        public IBritezaSwiftkeyPathProvider _pathProvider;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sdk">ISwiftKeySdk</param>
        /// <param name="pathProvider">IBritezaSwiftkeyPathProvider</param>
        /// <param name="logger">IBritezaPredictionLogger</param>
        /// <param name="zipFileService">IBritezaPredictionZipFileService</param>
        /// <param name="licenseKey">string</param>
        public SwiftKeyPredictionEngine(ISwiftKeySdk sdk, IBritezaSwiftkeyPathProvider pathProvider, IBritezaPredictionLogger logger, IBritezaPredictionZipFileService zipFileService, string licenseKey)
        {
            // Static field, so a second engine replaces the SDK for every instance, and disposing
            // any engine clears it for all.
            _swiftKeySdk = sdk;
            _licenseKey = licenseKey;
            _logger = logger;
            _zipFileService = zipFileService;
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// Creates SwiftKeyPredictor with specified language code
        /// </summary>
        /// <param name="language">languge code</param>
        /// <returns>ISwiftKeyWordPredictor</returns>
        public ISwiftKeyWordPredictor CreateWordPredictor(string language)
        {
            // Set to null by Dispose, so a disposed engine only hands out the shared empty
            // predictor.
            if (_swiftKeySdk == null)
            {
                return StubSwiftKeyWordPredictor;
            }

            // Null means unsupported; the original code, not the mapped one, goes into the log.
            string supportedLangCode = SwiftKeyResourceMap.GetSupportedLanguage(language);
            if (supportedLangCode == null)
            {
                _logger?.LogAndTrackError("Language Not Supported, invalid or unsupported language code: " + language);
                return StubSwiftKeyWordPredictor;
            }

            // Languages with a tuned predictor are built by reflection; their constructors must
            // take these six arguments in this order.
            if (_swiftKeyTypeMap.TryGetValue(supportedLangCode, out var predictorType))
            {
                return (ISwiftKeyWordPredictor)Activator.CreateInstance(
                    predictorType,
                    new object[] { _swiftKeySdk, _pathProvider, _logger, _zipFileService, _licenseKey, language });
            }
            // Every other supported language uses the generic predictor; the raw code is passed
            // and mapped again in the base constructor.
            return new GenericSwiftKeyWordPredictor(_swiftKeySdk, _pathProvider, _logger, _zipFileService, _licenseKey, language);
        }

        /// <inheritdoc/>
        public PredictionEngineInfo Info =>
            new PredictionEngineInfo
            {
                Manufacturer = "SwiftKey",
                Version = "1.6.8",
                Uid = Uid,
                SupportsDynamicModels = true
            };

        /// <inheritdoc/>
        public bool HasLanguage(string languageCode)
        {
            var languageCodeSwiftKey = SwiftKeyResourceMap.GetSupportedLanguage(languageCode);
            // Null or empty mapping both mean no support.
            if (string.IsNullOrEmpty(languageCodeSwiftKey))
            {
                return false;
            }
            if (!Directory.Exists(_pathProvider.SwiftKeyModelArchivePath))
            {
                return false;
            }
            // Only the archive has to exist; it is not opened, so a damaged zip still counts as
            // available.
            if (!File.Exists(Path.Combine(_pathProvider.SwiftKeyModelArchivePath, languageCodeSwiftKey + ".zip")))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public IWordPredictor FactoryWordPredictor(string languageCode)
        {
            return CreateWordPredictor(languageCode);
        }
        /// <inheritdoc/>
        public const string Uid = "5e817670-6447-434b-8a69-947b86594875";

        /// <summary>
        /// Maps unique SwiftKey language code to its predictor
        /// </summary>
        private static readonly Dictionary<string, Type> _swiftKeyTypeMap = new Dictionary<string, Type>()
        {
            { "ja_JP", typeof(JapaneseSwiftKeyWordPredictor) },
            { "zh_CN", typeof(ChineseSwiftKeyWordPredictor)  }
        };

        /// <summary>
        /// Reference to SwiftKeyPredictor that returns no results, for unsupported
        /// languages or failing loads.
        /// </summary>
        private static readonly ISwiftKeyWordPredictor StubSwiftKeyWordPredictor = new StubSwiftKeyWordPredictor();

        /// <summary>
        /// SwiftKeySdk, the return type of a swiftkey sdk factory fn.
        /// </summary>
        private static ISwiftKeySdk _swiftKeySdk = null;

        private string _licenseKey = String.Empty;
        #region IDisposable logic
        private bool disposedValue = false;

        /// <summary>
        /// Releases the shared SDK only when called from Dispose, not from the finalizer;
        /// disposedValue stops a second release per instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _swiftKeySdk?.Dispose();
                    _swiftKeySdk = null;
                }

                disposedValue = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        ~SwiftKeyPredictionEngine()
        {
            Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            // Dispose already ran, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
