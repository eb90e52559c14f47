using System;
using System.IO;
using System.Text;

namespace PelteMex.AtlasCore.NetStandard.Media;

/// <summary>
/// Tells the MIME type of media data from its leading bytes (its signature), not from a file name;
/// only types of the asked groups are reported, anything else gives null.
/// </summary>
public static class MediaFileSignatureHelper
{
	private const int HeaderLength = 512;

	/// <summary>
	/// Reads the header from the stream's current position and puts the position back, so the
	/// caller can load the data from the same stream afterwards.
	/// </summary>
	public static string GetMimeType(Stream stream, MimeTypeGroup groups)
	{
		if (stream == null || !stream.CanRead)
			return null;

		long start = stream.CanSeek ? stream.Position : 0;
		byte[] header = new byte[HeaderLength];
		int length = stream.ReadAtLeast(header, HeaderLength, throwOnEndOfStream: false);
		if (stream.CanSeek)
			stream.Position = start;
		return GetMimeType(header.AsSpan(0, length), groups);
	}

	public static string GetMimeType(byte[] data, MimeTypeGroup groups)
	{
		return data == null ? null : GetMimeType(data.AsSpan(0, Math.Min(data.Length, HeaderLength)), groups);
	}

	private static string GetMimeType(ReadOnlySpan<byte> h, MimeTypeGroup groups)
	{
		string mime = Image(h) ?? Audio(h) ?? Video(h);
		if (mime == null)
			return null;
		MimeTypeGroup group = mime.StartsWith("image/", StringComparison.Ordinal) ? MimeTypeGroup.Image
			: mime.StartsWith("audio/", StringComparison.Ordinal) ? MimeTypeGroup.Audio
			: MimeTypeGroup.Video;
		return (groups & group) != 0 ? mime : null;
	}

	private static string Image(ReadOnlySpan<byte> h)
	{
		if (Starts(h, 0, 0x89, 0x50, 0x4E, 0x47)) return "image/png";
		if (Starts(h, 0, 0xFF, 0xD8, 0xFF)) return "image/jpeg";
		if (Starts(h, 0, "GIF8")) return "image/gif";
		if (Starts(h, 0, "BM")) return "image/bmp";
		if (Starts(h, 0, "II*\0") || Starts(h, 0, "MM\0*")) return "image/tiff";
		if (Starts(h, 0, "RIFF") && Starts(h, 8, "WEBP")) return "image/webp";
		if (Starts(h, 0, 0x00, 0x00, 0x01, 0x00)) return "image/x-icon";
		if (Starts(h, 0, 0x01, 0x00, 0x00, 0x00) && Starts(h, 40, " EMF")) return "image/emf";
		if (Starts(h, 0, 0xD7, 0xCD, 0xC6, 0x9A) || Starts(h, 0, 0x01, 0x00, 0x09, 0x00) || Starts(h, 0, 0x02, 0x00, 0x09, 0x00))
			return "image/wmf";
		// SVG is text: an XML prolog, comments or a doctype may come before the root element.
		string text = Encoding.UTF8.GetString(h);
		if (text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith('<') && text.Contains("<svg", StringComparison.OrdinalIgnoreCase))
			return "image/svg+xml";
		return null;
	}

	private static string Audio(ReadOnlySpan<byte> h)
	{
		if (Starts(h, 0, "RIFF") && Starts(h, 8, "WAVE")) return "audio/wav";
		if (Starts(h, 0, "ID3")) return "audio/mpeg";
		if (Starts(h, 0, "OggS")) return "audio/ogg";
		if (Starts(h, 0, "fLaC")) return "audio/flac";
		if (Starts(h, 4, "ftypM4A")) return "audio/mp4";
		if (h.Length >= 2 && h[0] == 0xFF && (h[1] & 0xF6) == 0xF0) return "audio/aac";
		if (h.Length >= 2 && h[0] == 0xFF && (h[1] & 0xE0) == 0xE0) return "audio/mpeg";
		return null;
	}

	private static string Video(ReadOnlySpan<byte> h)
	{
		if (Starts(h, 4, "ftypqt")) return "video/quicktime";
		if (Starts(h, 4, "ftyp")) return "video/mp4";
		if (Starts(h, 0, 0x1A, 0x45, 0xDF, 0xA3)) return "video/webm";
		if (Starts(h, 0, "RIFF") && Starts(h, 8, "AVI ")) return "video/x-msvideo";
		return null;
	}

	private static bool Starts(ReadOnlySpan<byte> h, int offset, params byte[] signature) =>
		h.Length >= offset + signature.Length && h.Slice(offset, signature.Length).SequenceEqual(signature);

	private static bool Starts(ReadOnlySpan<byte> h, int offset, string signature) =>
		Starts(h, offset, Encoding.ASCII.GetBytes(signature));
}
