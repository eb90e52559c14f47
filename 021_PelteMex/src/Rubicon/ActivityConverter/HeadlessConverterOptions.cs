namespace PelteMex.Rubicon.ActivityConverter;

using Microsoft.Extensions.Logging;
using PelteMex.Atom;

/// <summary>
/// Configuration for a headless BM2 converter. Callers may pass pre-staged shared/application
/// data roots, or leave both unset to use the self-sufficient default (bundled archives
/// extracted into a scratch data root).
/// </summary>
public sealed class HeadlessConverterOptions
{
	/// <summary>
	/// The shared data root (shared symbol/language data). Set this with
	/// <see cref="ApplicationDataPath"/> to serve pre-staged data; leave both null/empty to use
	/// the converter's self-sufficient default - bundled Languages.arh and Symbols.arh extracted
	/// into a scratch data root, with the Titan checksum map copied to the app data root when
	/// bundled. Setting only one of the two is rejected.
	/// </summary>
	public string SharedDataPath { get; init; }

	/// <summary>The application data root.</summary>
	public string ApplicationDataPath { get; init; }

	/// <summary>
	/// Font directories in precedence order (earlier wins). Null or empty defaults to the
	/// bundled licensed subset first, then the unlicensed set.
	/// </summary>
	public IReadOnlyList<string> FontPaths { get; init; }

	/// <summary>
	/// Optional thumbnail generator for page thumbnails. Leave null to use the converter's
	/// own thumbnail generator over its font directories.
	/// </summary>
	public IThumbnailGenerator ThumbnailGenerator { get; init; }

	/// <summary>
	/// Host logger factory; when null a NullLoggerFactory is used so library diagnostics
	/// never reach an output stream by default.
	/// </summary>
	public ILoggerFactory LoggerFactory { get; init; }

	/// <summary>Test-build flag handed to the data manager at initialization.</summary>
	public bool IsTestBuild { get; init; }

	/// <summary>Per-conversion wall-clock timeout; a conversion still running after it is cancelled.</summary>
	public TimeSpan ConversionTimeout { get; init; } = TimeSpan.FromSeconds(120);

	/// <summary>Bounded stop window after a timeout cancel. An activity that still has not
	/// stopped after this long is ABANDONED (see <see cref="ConversionAbandonedException"/>).
	/// </summary>
	public TimeSpan CancellationGrace { get; init; } = TimeSpan.FromSeconds(30);
}
