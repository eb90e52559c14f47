namespace PelteMex.Rubicon.ActivityConverter;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.ActivityConverter.Internal;
using PelteMex.Rubicon.Rubicon;
using PelteMex.TitanConverter;
using Common.NetStandard.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Atom;
using ProjectSys;

/// <summary>
/// Converts legacy Titan BM2 activity files into Rubicon BPF projects without a UI thread.
/// The converter statics are process-wide and initialized once, from the first instance's
/// options.
/// </summary>
public sealed class HeadlessActivityConverter
{
	/// <summary>True once the converter statics are initialized for this process.</summary>
	private static bool _initialized;

	/// <summary>
	/// Sticky once any conversion in this process is abandoned (see <see cref="ConversionAbandonedException"/>):
	/// the converter statics are process-wide and an uncooperative conversion may still hold them, so the
	/// process may not convert again. Deliberately never reset.
	/// </summary>
	private static volatile bool _processAbandoned;

	/// <summary>Serializes first-instance static initialization across threads.</summary>
	private static readonly object InitGate = new();
	private readonly HeadlessConverterOptions _options;
	private readonly ILoggerFactory _loggerFactory;
	private readonly ILogger _logger;
	private readonly string[] _fontPaths;
	private readonly string _sharedDataPath;
	private readonly string _appDataPath;

	/// <summary>
	/// The converter's own rendering services over the converter's font directories.
	/// </summary>
	private readonly ConverterRenderingBundle _rendering;

	/// <summary>Creates a converter over the supplied options (roots, font paths, logger).</summary>
	public HeadlessActivityConverter(HeadlessConverterOptions options)
	{
		_options = options ?? throw new ArgumentNullException(nameof(options));
		// Zero or negative windows are rejected; a zero wait would cancel every conversion
		// immediately.
		if (options.ConversionTimeout <= TimeSpan.Zero)
		{
			throw new ArgumentOutOfRangeException(nameof(options), "ConversionTimeout must be positive.");
		}

		if (options.CancellationGrace <= TimeSpan.Zero)
		{
			throw new ArgumentOutOfRangeException(nameof(options), "CancellationGrace must be positive.");
		}

		_loggerFactory = options.LoggerFactory ?? NullLoggerFactory.Instance;
		_logger = _loggerFactory.CreateLogger(nameof(HeadlessActivityConverter));

		_fontPaths = ResolveFontPaths(options.FontPaths);
		// Rendering must exist before EnsureInitialized, because the default thumbnail generator
		// comes from it.
		_rendering = ConverterRenderingFactory.Create(_fontPaths, _loggerFactory);
		(_sharedDataPath, _appDataPath) = ResolveDataPaths(options);

		// Only the first instance's options initialize the process statics; later instances' data
		// paths and thumbnail generators are ignored there.
		EnsureInitialized();
	}

	/// <summary>
	/// Converts one BM2 file to a BPF project file. Blocking; run it on a background
	/// thread for UI-host callers.
	/// </summary>
	/// <remarks>
	/// A conversion that does not complete within <see cref="HeadlessConverterOptions.ConversionTimeout"/>
	/// is cancelled. If it then does not stop within <see cref="HeadlessConverterOptions.CancellationGrace"/>,
	/// it is abandoned: <see cref="ConversionAbandonedException"/> is thrown, and every later attempt in
	/// this process throws it immediately, since the still-running conversion holds the process-wide
	/// converter statics.
	/// </remarks>
	public HeadlessConversionResult Convert(string inputPath, string outputPath)
	{
		return this.Convert(inputPath, outputPath, settings: null);
	}

	/// <summary>
	/// Converts one BM2 file with per-call <see cref="AtlasPortSettings"/>.
	/// </summary>
	/// <remarks>See the overload above for the timeout and abandonment policy.</remarks>
	/// <param name="inputPath">BM2 input path.</param>
	/// <param name="outputPath">BPF output path.</param>
	/// <param name="settings">Optional per-call <see cref="AtlasPortSettings"/>.</param>
	/// <returns>Conversion result.</returns>
	public HeadlessConversionResult Convert(string inputPath, string outputPath, AtlasPortSettings settings)
	{
		ArgumentNullException.ThrowIfNull(inputPath);
		ArgumentNullException.ThrowIfNull(outputPath);
		settings?.Validate();
		// Checked before any project is created, so a refused call leaves nothing behind.
		ThrowIfProcessAbandoned();

		// A Bpf project manager whose destination is the output file; its root project receives
		// the imported pages.
		MpsManager mpsManager = MpsManager.CreateProjectManager(new NewProjectData { DestFilename = outputPath, Type = ProjectFileType.Project }, _loggerFactory);
		// Set by the completion callback, which may run on another thread; the captured locals are
		// read only after the wait.
		ManualResetEventSlim completed = new(false);
		bool cancelled = false;
		string[] warnings = Array.Empty<string>();
		int pageCount = 0;
		bool conversionAbandoned = false;

		try
		{
			MpsProject converterSupportProject = mpsManager.RootProject;
			HeadlessAppMngr appManager = new(_loggerFactory.CreateLogger(nameof(HeadlessAppMngr)));
			AtlasPort atlasPort = new(_rendering.TextMeasurement, _loggerFactory.CreateLogger<AtlasPort>())
			{
				SettingsOverride = settings
			};

			atlasPort.ConvertActivity(
				inputPath,
				appManager,
				converterSupportProject,
				_ => { },
				(canceled, warns) =>
				{
					cancelled = canceled;
					warnings = warns ?? Array.Empty<string>();
					pageCount = atlasPort.ImportedPageCount;
					completed.Set();
				});

			ConversionWaitOutcome outcome = WaitForConversion(
				completed,
				() =>
				{
					_logger.LogWarning("Conversion of '{Input}' exceeded {Timeout}s; cancelling.", inputPath, _options.ConversionTimeout.TotalSeconds);
					atlasPort.Cancel();
				},
				_options.ConversionTimeout,
				_options.CancellationGrace);

			// Both Completed and StoppedAfterCancel fall through to building the result.
			conversionAbandoned = outcome == ConversionWaitOutcome.Abandoned;
		}
		finally
		{
			// Not disposed when abandoned: the still-running conversion may still use the
			// project's resources.
			if (!conversionAbandoned)
			{
				mpsManager.Dispose();
			}
		}

		if (conversionAbandoned)
		{
			// Sticky: refuse all future conversions in this process.
			_processAbandoned = true;

			_logger.LogError(
				"Conversion of '{Input}' did not stop within {Grace}s of cancellation; abandoning this process.",
				inputPath,
				_options.CancellationGrace.TotalSeconds);

			throw new ConversionAbandonedException(inputPath, _options.ConversionTimeout, _options.CancellationGrace);
		}

		// A missing output file counts as size 0, which makes the result unsuccessful.
		long outputSize = File.Exists(outputPath) ? new FileInfo(outputPath).Length : 0;
		// completed.IsSet is read again here, so Completed is true whenever the callback ran.
		HeadlessConversionResult result = new(completed.IsSet, cancelled, warnings, outputPath, outputData: null, outputSize, pageCount);
		if (!result.Succeeded)
		{
			// Partial output from a failed or cancelled run is removed, so a leftover file never
			// passes as a result.
			TryDeleteFile(outputPath);
		}

		return result;
	}

	/// <summary>
	/// Converts BM2 bytes to project bytes through a temporary directory.
	/// </summary>
	public HeadlessConversionResult Convert(byte[] input, string sourceFileName = null)
	{
		return Convert(input, sourceFileName, settings: null);
	}

	/// <summary>
	/// Converts BM2 bytes with per-call <see cref="AtlasPortSettings"/>.
	/// </summary>
	/// <param name="input">BM2 input bytes.</param>
	/// <param name="sourceFileName">
	/// Original source filename; its extension names the temporary input file (".bm2" when absent).
	/// </param>
	/// <param name="settings">Optional per-call <see cref="AtlasPortSettings"/>.</param>
	/// <returns>Conversion result.</returns>
	public HeadlessConversionResult Convert(byte[] input, string sourceFileName, AtlasPortSettings settings)
	{
		ArgumentNullException.ThrowIfNull(input);

		// A fresh GUID directory per call keeps concurrent byte conversions apart.
		string root = Path.Combine(Path.GetTempPath(), "bm-headless-convert", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		string inputPath = Path.Combine(root, "input" + GetSourceExtension(sourceFileName));
		string outputPath = Path.Combine(root, "output.bpf");
		bool retainTemp = false;

		try
		{
			File.WriteAllBytes(inputPath, input);
			HeadlessConversionResult fileResult = this.Convert(inputPath, outputPath, settings);
			// Output bytes are read only on success; otherwise OutputData is null.
			byte[] outputData = fileResult.Succeeded ? File.ReadAllBytes(outputPath) : null;
			// OutputPath is null because the temporary directory is deleted before the caller sees
			// the result.
			return new HeadlessConversionResult(
				fileResult.Completed,
				fileResult.Cancelled,
				fileResult.Warnings.ToArray(),
				outputPath: null,
				outputData,
				fileResult.OutputSize,
				fileResult.PageCount);
		}
		catch (ConversionAbandonedException)
		{
			// The still-running conversion may still use the input/output files.
			retainTemp = true;
			throw;
		}
		finally
		{
			if (!retainTemp)
			{
				TryDeleteDirectory(root);
			}
		}
	}

	private static void ThrowIfProcessAbandoned()
	{
		if (_processAbandoned)
		{
			throw new ConversionAbandonedException();
		}
	}

	/// <summary>
	/// Waits for completion within <paramref name="timeout"/>, cancels through <paramref name="cancel"/> on expiry, and
	/// waits a bounded grace for a cooperative stop.
	/// </summary>
	/// <param name="completed">Signalled by the completion handler.</param>
	/// <param name="cancel">Cancellation entry point.</param>
	/// <param name="timeout">Completion window.</param>
	/// <param name="grace">Stop window for the cooperative cancellation stop.</param>
	internal static ConversionWaitOutcome WaitForConversion(ManualResetEventSlim completed, Action cancel, TimeSpan timeout, TimeSpan grace)
	{
		// The first wait covers the whole timeout; cancel runs only when it expires.
		if (completed.Wait(timeout))
		{
			return ConversionWaitOutcome.Completed;
		}

		cancel();

		// The grace is a second, separate wait, so the worst case is timeout plus grace.
		return completed.Wait(grace) ? ConversionWaitOutcome.StoppedAfterCancel : ConversionWaitOutcome.Abandoned;
	}

	/// <summary>
	/// Initializes the converter statics exactly once per process, against this instance's
	/// paths, before any conversion work touches them.
	/// </summary>
	private void EnsureInitialized()
	{
		// The lock is held through the synchronous data open, so concurrent constructors block
		// until it finishes.
		lock (InitGate)
		{
			if (_initialized)
			{
				return;
			}

			// Statics are set up before the data manager opens; if the open throws, _initialized
			// stays false and the next instance retries.
			HeadlessConverterBootstrap.InitializeConverterStatics(
				_options.ThumbnailGenerator ?? CreateDefaultThumbnailGenerator(),
				_loggerFactory);

			IPathConfig paths = new HeadlessConverterPathConfig(_sharedDataPath, _appDataPath);
			IUserSettingsProvider userSettings = new HeadlessUserSettingsProvider();
			using StartupProgress startupProgress = StartupProgress.NoProgress(NullLogger.Instance);
			LWDataManager.Open(_loggerFactory.CreateLogger("HeadlessActivityConverter"), paths, userSettings, _options.IsTestBuild, startupProgress)
				.GetAwaiter()
				.GetResult();

			// Set last, so a failed initialization is never recorded as done.
			_initialized = true;
		}
	}

	private IThumbnailGenerator CreateDefaultThumbnailGenerator()
	{
		return this._rendering.ThumbnailGenerator;
	}

	private static string[] ResolveFontPaths(IReadOnlyList<string> configured)
	{
		// An empty list falls back to the defaults, the same as null.
		if (configured is not null && configured.Count > 0)
		{
			return configured.ToArray();
		}

		// Default: the converter's own staged licensed subset first, then the unlicensed set.
		string baseDir = AppContext.BaseDirectory;
		return new[]
		{
			Path.Combine(baseDir, "fonts", "licensed"),
			Path.Combine(baseDir, "fonts", "unlicensed")
		};
	}

	private static (string shared, string app) ResolveDataPaths(HeadlessConverterOptions options)
	{
		bool hasShared = !string.IsNullOrWhiteSpace(options.SharedDataPath);
		bool hasApp = !string.IsNullOrWhiteSpace(options.ApplicationDataPath);

		if (hasShared && hasApp)
		{
			return (options.SharedDataPath, options.ApplicationDataPath);
		}

		// Exactly one root set is an error; both unset means self-provision.
		if (hasShared != hasApp)
		{
			throw new InvalidOperationException(
				"Set both SharedDataPath and ApplicationDataPath to serve pre-staged data, or neither to self-provision from the bundled archives.");
		}

		// Default: self-provision from the bundled library archives.
		return ProvisionBundledData();
	}

	private static (string shared, string app) ProvisionBundledData()
	{
		// HOME is used when set, otherwise the temp directory; the data root is shared by every
		// process using that base.
		string root = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), "bm-converter-data");
		string sharedData = Path.Combine(root, "SharedData");
		string appData = Path.Combine(root, "AppData");
		string assetDir = Path.Combine(AppContext.BaseDirectory, "SharedDataAssets");

		ExtractIfMissing(Path.Combine(assetDir, "Languages.arh"), Path.Combine(sharedData, "Languages"));
		ExtractIfMissing(Path.Combine(assetDir, "Symbols.arh"), Path.Combine(sharedData, "Symbols"));
		Directory.CreateDirectory(Path.Combine(appData, "logs"));

		// Copy the bundled checksum map into the app data root when present.
		string checksumMap = Path.Combine(assetDir, "TitanChecksumMap.dat");
		if (File.Exists(checksumMap))
		{
			// Overwritten on each provisioning so the copy matches the bundled map.
			File.Copy(checksumMap, Path.Combine(appData, "TitanChecksumMap.dat"), overwrite: true);
		}

		return (sharedData, appData);
	}

	private static void ExtractIfMissing(string archivePath, string destination)
	{
		// Idempotent across processes: a populated destination is trusted as-is.
		if (Directory.Exists(destination) && Directory.EnumerateFileSystemEntries(destination).Any())
		{
			return;
		}

		if (!File.Exists(archivePath))
		{
			throw new FileNotFoundException(
				"Bundled converter data archive not found: " + archivePath + ". Build the host with /p:UseInProcessConverter=true so the archives are copied to output, or set HeadlessConverterOptions.SharedDataPath/ApplicationDataPath to pre-staged data.",
				archivePath);
		}

		Directory.CreateDirectory(destination);
		// Overwrites only apply when the directory is empty; a partly extracted directory is left
		// as it is.
		ZipFile.ExtractToDirectory(archivePath, destination, overwriteFiles: true);
	}

	private static string GetSourceExtension(string sourceFileName)
	{
		if (!string.IsNullOrEmpty(sourceFileName))
		{
			string ext = Path.GetExtension(sourceFileName);
			if (!string.IsNullOrEmpty(ext))
			{
				return ext;
			}
		}

		// With no name or no extension the temporary input is treated as BM2.
		return ".bm2";
	}

	/// <summary>
	/// Cleanup failures are swallowed so they never hide the conversion result or exception.
	/// </summary>
	private static void TryDeleteDirectory(string path)
	{
		try
		{
			if (Directory.Exists(path))
			{
				Directory.Delete(path, recursive: true);
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}

	private static void TryDeleteFile(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}
}
