using System;

namespace PelteMex.AtlasCore.NetStandard.Media;

/// <summary>
/// MIME type names of the media the engine tells apart by signature, and tests on them.
/// </summary>
public static class MimeType
{
	public const string ImageSvg = "image/svg+xml";
	public const string ImageEmf = "image/emf";
	public const string ImageWmf = "image/wmf";

	/// <summary>True for the Windows metafile types (EMF and WMF).</summary>
	public static bool IsMetaFile(string mimeType) =>
		string.Equals(mimeType, ImageEmf, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(mimeType, ImageWmf, StringComparison.OrdinalIgnoreCase);
}
