/*
 * Streams local files to a media player over an HTTP listener on the loopback address.
 * StartListening asks the port selector for a port and tries up to five times, then starts
 * AcceptLoop without awaiting it. AcceptLoop hands each request to Serve on the thread pool. Serve
 * maps the path after /mediaFile/ to a file, detects its MIME type from the file's bytes, honours
 * a single byte range and copies the bytes out. Dispose closes the listener, which ends
 * AcceptLoop.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PelteMex.AtlasCore.NetStandard.Media;

/// <summary>
/// Serves media files to the page over HTTP on the loopback address, at
/// <c>{ListeningURL}mediaFile/{escaped file path}</c>, with byte ranges so players can seek.
/// </summary>
public sealed class HttpMediaStreamerDaemon : IDisposable
{
	private const string MediaFilePath = "/mediaFile/";
	private const int StartAttempts = 5;

	private readonly ILogger _logger;
	private readonly ListeningPortSelector _portSelector;
	private HttpListener _listener;

	public HttpMediaStreamerDaemon(ILogger logger)
	{
		_logger = logger;
		_portSelector = new ListeningPortSelector(logger);
	}

	/// <summary>
	/// Null until the listener runs; ends with a slash.
	/// </summary>
	public string ListeningURL { get; private set; }

	/// <summary>
	/// Starts on a free loopback port (trying another when the chosen one is taken) and serves
	/// requests until disposed.
	/// </summary>
	public void StartListening()
	{
		// Stops at the first listener that starts; after five failures ListeningURL stays null.
		for (int attempt = 0; attempt < StartAttempts && _listener == null; attempt++)
		{
			string prefix = $"http://127.0.0.1:{_portSelector.GetAvailablePort()}/";
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			try
			{
				listener.Start();
			}
			catch (HttpListenerException ex)
			{
				_logger.LogWarning(ex, "HttpMediaStreamerDaemon could not listen on {Prefix}.", prefix);
				// Releases the failed listener before the next port is tried.
				listener.Close();
				continue;
			}

			_listener = listener;
			ListeningURL = prefix;
			_logger.LogDebug("HttpMediaStreamerDaemon listening on {Prefix}.", prefix);
			_ = AcceptLoop(listener);
		}
	}

	private async Task AcceptLoop(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				// Once the listener is closed, a pending wait throws and the filter below ends the
				// loop. An error while still listening is logged and accepting goes on.
				context = await listener.GetContextAsync().ConfigureAwait(false);
			}
			catch (Exception) when (!listener.IsListening)
			{
				return;
			}
			catch (HttpListenerException ex)
			{
				_logger.LogWarning(ex, "HttpMediaStreamerDaemon failed to accept a request.");
				continue;
			}

			// Runs off the accept loop so that a long transfer never holds up the next request.
			_ = Task.Run(() => Serve(context));
		}
	}

	private async Task Serve(HttpListenerContext context)
	{
		var response = context.Response;
		try
		{
			// Drops the query, then unescapes the rest, e.g. "/mediaFile/C%3A%5Ca.mp4?t=1" gives
			// "C:\a.mp4".
			string rawPath = context.Request.RawUrl?.Split('?')[0] ?? string.Empty;
			string filePath = rawPath.StartsWith(MediaFilePath, StringComparison.Ordinal)
				? Uri.UnescapeDataString(rawPath.Substring(MediaFilePath.Length))
				: null;
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
			{
				response.StatusCode = (int)HttpStatusCode.NotFound;
				return;
			}

			// The share flags let other code write or delete the file while it is being streamed.
			await using var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536, useAsync: true);
			long length = file.Length;
			// Defaults to the whole file; an empty file gives end -1 and a length of 0.
			long start = 0, end = length - 1;
			response.ContentType = MediaFileSignatureHelper.GetMimeType(file, MimeTypeGroup.Audio | MimeTypeGroup.Video | MimeTypeGroup.Image)
				?? "application/octet-stream";
			response.AddHeader("Accept-Ranges", "bytes");

			// For example, with length 1000 and "bytes=200-", this sends 200-999/1000 with a
			// length of 800.
			if (TryParseRange(context.Request.Headers["Range"], length, ref start, ref end))
			{
				response.StatusCode = (int)HttpStatusCode.PartialContent;
				response.AddHeader("Content-Range", $"bytes {start}-{end}/{length}");
			}
			else if (context.Request.Headers["Range"] != null)
			{
				response.StatusCode = (int)HttpStatusCode.RequestedRangeNotSatisfiable;
				response.AddHeader("Content-Range", $"bytes */{length}");
				return;
			}

			response.ContentLength64 = end - start + 1;
			// HEAD requests get the headers and length only.
			if (context.Request.HttpMethod == "HEAD")
				return;

			file.Position = start;
			byte[] buffer = new byte[65536];
			long remaining = end - start + 1;
			while (remaining > 0)
			{
				// The cast is safe because the count is at most the buffer size. A zero read means
				// the file shrank, so copying stops early.
				int read = await file.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, remaining))).ConfigureAwait(false);
				if (read == 0)
					break;
				await response.OutputStream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
				remaining -= read;
			}
		}
		catch (Exception ex) when (ex is IOException or HttpListenerException or UnauthorizedAccessException)
		{
			// The player may drop the connection mid-file, e.g. when it seeks.
			_logger.LogDebug(ex, "HttpMediaStreamerDaemon stopped serving {Url}.", context.Request.RawUrl);
		}
		finally
		{
			try
			{
				// Runs on every path, including the 404 and 416 returns, and ignores errors when
				// the client has already gone.
				response.Close();
			}
			catch (Exception ex) when (ex is IOException or HttpListenerException or ObjectDisposedException)
			{
			}
		}
	}

	/// <summary>
	/// One range of the form "bytes=first-[last]" or "bytes=-suffix"; false for none or one that
	/// falls outside the file.
	/// </summary>
	private static bool TryParseRange(string header, long length, ref long start, ref long end)
	{
		// A request for several ranges is treated as no range.
		if (header == null || !header.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) || header.Contains(','))
			return false;
		string[] parts = header.Substring(6).Split('-');
		if (parts.Length != 2)
			return false;
		if (parts[0].Length == 0)
		{
			if (!long.TryParse(parts[1], out long suffix) || suffix <= 0)
				return false;
			// For example, with length 1000, "bytes=-300" gives 700-999, and a suffix longer than
			// the file starts at 0.
			start = Math.Max(0, length - suffix);
			end = length - 1;
			return length > 0;
		}
		if (!long.TryParse(parts[0], out long first) || first >= length)
			return false;
		// An open end means the last byte, and a larger end is clamped: with length 1000,
		// "500-99999" gives 500-999. An unparsable end becomes -1, so the check below fails.
		long last = parts[1].Length == 0 ? length - 1 : long.TryParse(parts[1], out long l) ? Math.Min(l, length - 1) : -1;
		if (last < first)
			return false;
		start = first;
		end = last;
		return true;
	}

	public void Dispose()
	{
		// Clears the URL and field before closing, so nothing reads a closed listener through
		// them.
		ListeningURL = null;
		var listener = _listener;
		_listener = null;
		listener?.Close();
	}
}
