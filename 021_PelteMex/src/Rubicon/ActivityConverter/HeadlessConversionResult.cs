namespace PelteMex.Rubicon.ActivityConverter;

/// <summary>In-process result of one BM2-to-project conversion.</summary>
public sealed class HeadlessConversionResult
{
	internal HeadlessConversionResult(bool completed, bool cancelled, string[] warnings, string outputPath, byte[] outputData, long outputSize, int pageCount)
	{
		this.Completed = completed;
		this.Cancelled = cancelled;
		// Null warnings become empty, so Failed and callers never see null.
		this.Warnings = warnings ?? Array.Empty<string>();
		this.OutputPath = outputPath;
		this.OutputData = outputData;
		this.OutputSize = outputSize;
		this.PageCount = pageCount;
	}

	/// <summary>True when the conversion reported completion.</summary>
	public bool Completed { get; }

	/// <summary>True when the activity was cancelled before finishing.</summary>
	public bool Cancelled { get; }

	/// <summary>Collected load warnings/errors usable as client diagnostics.</summary>
	public IReadOnlyList<string> Warnings { get; }

	/// <summary>Path of the produced project file for file-based conversions.</summary>
	public string OutputPath { get; }

	/// <summary>Produced project bytes for byte-based conversions.</summary>
	public byte[] OutputData { get; }

	/// <summary>Produced project file size in bytes (0 when no file was produced).</summary>
	public long OutputSize { get; }

	/// <summary>Number of pages imported into the produced project.</summary>
	public int PageCount { get; }

	/// <summary>True when the warnings report a failed conversion.</summary>
	public bool Failed => this.Warnings.Contains("InvalidPackage") || this.Warnings.Contains("ConversionFailed") || this.Warnings.Contains("NoBoardsConverted");

	/// <summary>True when the conversion completed, was not cancelled or failed, and produced output.</summary>
	public bool Succeeded => this.Completed && !this.Cancelled && !this.Failed && this.OutputSize > 0;
}
