namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// A provider interface of directory paths required to load up a session with the SwiftKey SDK.
    /// </summary>
    public interface IBritezaSwiftkeyPathProvider
    {
        /// <summary>
        /// Gets the file path to the default static (i.e., non-personalized) SwiftKey model archive.
        /// </summary>
        string SwiftKeyModelArchivePath { get; }

        /// <summary>
        /// Gets the file path to the static working path for the models, primarily used to hold mutable files that cannot be opened from an archive.
        /// </summary>
        string StaticWorkingPath { get; }

        /// <summary>
        /// Gets the file path to the dynamic (i.e., personalized) working path for the models, primarily used to hold mutable files that cannot be opened from an archive.
        /// </summary>
        string DynamicWorkingPath { get; }

        /// <summary>
        /// Gets the temporary path for preparing downloaded archives.
        /// </summary>
        string DesiredTempPath { get; }

        /// <summary>
        /// Gets the file path to the SwiftKey default punctuation file.
        /// </summary>
        string SwiftKeyDefaultPunctuationFilePath { get; }
    }
}
