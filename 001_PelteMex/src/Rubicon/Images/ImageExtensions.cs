using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using System;

namespace PelteMex.Rubicon.Images
{
	public static class ImageExtensions
	{
		public static string ToDataUrl(this IImage image)
		{
			var native = image?.GetNativeImage();

			if (native is byte[] imageBytes)
			{
				return ToImageDataUrl(imageBytes);
			}
			else if (native is string imageUrl)
			{
				return imageUrl;
			}
			return null;
		}

		public static string ToImageDataUrl(this byte[] imageBytes) 
		{ 
			string imageString = Convert.ToBase64String(imageBytes ?? Array.Empty<byte>());
			// When the signature helper yields no MIME type the URL is labelled image/bmp; a null
			// array is encoded as an empty payload.
			var mime = MediaFileSignatureHelper.GetMimeType(imageBytes, MimeTypeGroup.Image);
			return "data:"+ (mime ?? "image/bmp") +";base64," + imageString;
		}

		public static bool IsDataUrl(string url) => url?.StartsWith("data:", StringComparison.Ordinal) ?? false;

		public static bool IsFileUrl(string url) => url?.StartsWith("file://", StringComparison.Ordinal) ?? false;

		public static byte[] BytesFromDataUrl(string url)
		{
			if (IsDataUrl(url))
			{
				var comaIndex = url.IndexOf(",");
				if (comaIndex < 0 || comaIndex >= url.Length)
				{
					return null;
				}
				// Decodes everything after the first comma, so "data:x;base64,AQID" gives bytes 1,
				// 2, 3; text that is not valid base64 makes Convert.FromBase64String throw
				// FormatException.
				return Convert.FromBase64String(url.Substring(comaIndex + 1));	
			}
			return null;
		}

		public static byte[] BytesFromFileUrl(string url)
		{
			if (IsFileUrl(url))
			{
				var reference = new Uri(url);
				// LocalPath is already unescaped to the real path, for example %20 becomes a
				// space, and it keeps drive letters and share hosts.
				return System.IO.File.ReadAllBytes(reference.LocalPath);
			}
			else
			{
				return null;
			}
		}

		public static bool LoadFromDataUrl(this IImage image, string url) 
		{
			var bytes = BytesFromDataUrl(url);
			// Returns false without touching the image when the URL is not a data URL or has no
			// comma.
			return bytes is not null && image.LoadFromByteArray(bytes); 
		}
	}
}
