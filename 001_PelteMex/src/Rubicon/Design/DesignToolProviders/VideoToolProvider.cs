/*
 * Places a video atom from the design tools and fills it from a URL in the background.
 * SetCurrentVideo records the selection, and GetToolAtoms creates a fresh centred Video atom and
 * remembers it. CommitOp queues DownloadVideo for that atom on the async task tracker. The
 * download writes to a temp file and reports progress to the atom. It then turns the file into an
 * embedded media link or deletes it, and reports failures on the atom and in the log.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common.NetStandard.RubiconInterface;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using ProjectSys;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
	public class VideoToolProvider : IDesignToolProvider
	{
		private readonly FileDownloadService _fileDownloadService;
		private readonly MpsMediaCacheManager _mediaCacheManager;
		private readonly IAsyncTaskTracker _asyncTaskTracker;
		private readonly IAtomCommander _commandService;
		private readonly ITranslationService _translationService;
		private readonly ILogger<VideoToolProvider> _logger;

		/// <summary>
		/// Both are cleared after any commit or cancel, so CommitOp works on the state and atom of
		/// the current placement.
		/// </summary>
		private VideoToolState? _curVideoState;
		private Video? _lastVideoAtom;

		public VideoToolProvider(
			FileDownloadService fileDownloadService,
			MpsMediaCacheManager mediaCacheManager,
			IAsyncTaskTracker asyncTaskTracker,
			IAtomCommander commandService,
			ITranslationService translationService,
			ILogger<VideoToolProvider> logger
		)
		{
			_fileDownloadService = fileDownloadService;
			_mediaCacheManager = mediaCacheManager;
			_asyncTaskTracker = asyncTaskTracker;
			_commandService = commandService;
			_translationService = translationService;
			_logger = logger;
		}

		/// <summary>
		/// Never returns null: each call builds a new 100 by 100 touch video, offset by (-50, -50)
		/// to centre it, and replaces _lastVideoAtom.
		/// </summary>
		public ToolItem[]? GetToolAtoms(MainWindow mainWindow)
		{
			Video video = new Video(mainWindow)
			{
				BoundingBox = new System.Drawing.Rectangle(0, 0, 100, 100),
				TouchVideo = true,
			};
			video.GenerateUniqueId();
			video.Name = _translationService.Translate(new TranslatableString("editor.friendlyObjectName." + video.FriendlyObjectName, video.FriendlyObjectName));
			_lastVideoAtom = video;

			ToolItem[] toolItems =
			{
				new ToolItem { TargetAtom = video, AtomOffset = new System.Drawing.Point(-video.BoundingBox.Width / 2, -video.BoundingBox.Height / 2) }
			};
			return toolItems;
		}

		public void SetCurrentVideo(string id, string name, string url)
		{
			// Only a new id resets state; the same id with a different name or URL keeps the old
			// state.
			if (id != _curVideoState?.Id)
			{
				CancelOp();
				_curVideoState = new VideoToolState(id, name, url);
			}
		}

		public void CommitOp()
		{
			// Cancels when no atom was placed, the atom is disposed, or the URL is empty;
			// _curVideoState is assumed to be set.
			if (_lastVideoAtom == null || _lastVideoAtom.IsDisposed || string.IsNullOrEmpty(_curVideoState!.VideoUrl))
			{
				CancelOp();
				return;
			}

			// The atom is copied to a local, so the queued lambda keeps it after ClearState nulls
			// the field.
			Video videoAtom = _lastVideoAtom;
			_asyncTaskTracker.TrackTask(ct => DownloadVideo(
				_curVideoState!,
				videoAtom,
				_mediaCacheManager,
				_fileDownloadService,
				_commandService,
				_logger,
				ct
				));
			ClearState();
		}

		public void CancelOp()
		{
			ClearState();
		}

		private void ClearState()
		{
			_lastVideoAtom = null;
			_curVideoState = null;
		}

		private static async Task DownloadVideo(
			VideoToolState state,
			Video videoAtom,
			MpsMediaCacheManager mediaCacheManager,
			FileDownloadService fileDownloadService,
			IAtomCommander commandService,
			ILogger logger,
			CancellationToken ct
			)
		{
			string? tempFile = null;
			try
			{
				// GetTempFileName creates an empty file on disk, so each exit path either deletes
				// it or hands it to the media cache.
				tempFile = Path.GetTempFileName();
				DebouncedProgressCallback<FileDownloaderProgress> progress = new DebouncedProgressCallback<FileDownloaderProgress>(100, p =>
				{
					// The download is abandoned once the atom is disposed or already has a
					// non-empty FileId.
					if (videoAtom.IsDisposed)
						throw new OperationCanceledException();
					if (!string.IsNullOrEmpty(videoAtom.FileId))
						throw new OperationCanceledException();
					commandService.SendCommandAsync(new ContentProgressCommand(videoAtom.UniqueId, AtomContentProgressState.InProgress, p.Progress));
				});

				await fileDownloadService.DownloadFileAsync(state.VideoUrl, tempFile, ct, progress);
				progress.FlushLastReport();
				// A cancellation requested after the transfer still skips linking; the cancel
				// handler then deletes the file.
				ct.ThrowIfCancellationRequested();

				// Only a null FileId receives the link, and the temp file is then left for the
				// media cache. In every other case the downloaded file is deleted.
				if (!videoAtom.IsDisposed && videoAtom.FileId == null)
				{
					string videoLink = mediaCacheManager.CreateEmbeddedLink(tempFile, state.Name, FileType.Video);
					videoAtom.FileId = videoLink;
				}
				else
				{
					DeleteTempFile(tempFile);
				}

				commandService.SendCommandAsync(new ContentProgressCommand(videoAtom.UniqueId, AtomContentProgressState.Complete));

				// Marks the containing page dirty when the atom sits on one.
				Page? parentPage = videoAtom?.PageOf();
				if (parentPage != null)
					parentPage.IsDirty = true;
			}
			catch (OperationCanceledException)
			{
				// Cancellation deletes the file without sending any further progress command.
				DeleteTempFile(tempFile);
			}
			catch (System.Exception ex)
			{
				// Other errors delete the file, show a translated failure message naming the video
				// on the atom, and log the exception.
				DeleteTempFile(tempFile);
				commandService.SendCommandAsync(new ContentProgressCommand(
					videoAtom.UniqueId,
					new TranslatableString("activities.mediaDownload.failed.message", new Subject<string>(state.Name), "Download Failed")));
				logger.LogError(ex, "Failed to download dropped video {VideoName}.", state.Name);
			}
		}

		/// <summary>
		/// Best effort: a null path is skipped, File.Delete ignores a missing file, and any other
		/// exception is swallowed.
		/// </summary>
		private static void DeleteTempFile(string? tempFile)
		{
			try
			{
				if (tempFile != null) File.Delete(tempFile);
			}
			catch { }
		}
	}

	/// <summary>
	/// Immutable selection: the id for change detection, the name for the embedded link and
	/// messages, and the download URL.
	/// </summary>
	internal class VideoToolState
	{
		public VideoToolState(string id, string name, string videoUrl)
		{
			Id = id;
			Name = name;
			VideoUrl = videoUrl;
		}

		public string Id { get; }
		public string Name { get; }
		public string VideoUrl { get; }
	}
}
