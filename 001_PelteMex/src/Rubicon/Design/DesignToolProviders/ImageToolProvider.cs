/*
 * Places an image as a SmartSym atom from the design tools, then downloads the full image into it.
 * SetCurrentImage stores the preview bytes as a temporary embedded link. GetToolAtoms builds a
 * symbol pointing at that link and remembers it. CommitOp hands the download to the async task
 * tracker, while CancelOp disposes the link. The download reports progress to the atom, stops once
 * the symbol is disposed or re-pointed, and swaps in an unavailable placeholder on any failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Design.DesignToolProviders
{
	public class ImageToolProvider : IDesignToolProvider
	{
		private readonly IAppMngr _appMngr;
		private readonly MpsMediaCacheManager _mediaCacheManager;
		private readonly SymbolDownloadService _smartSymImageDownloader;
		private readonly IAsyncTaskTracker _asyncTaskTracker;
		private readonly IAtomCommander _atomCommandService;
		private readonly ITranslationService _translationService;
		private readonly DesignMode _designMode;

		/// <summary>
		/// Image currently selected for the tool; its temporary embedding link is disposed by
		/// CancelOp but not by the commit path.
		/// </summary>
		private ImageToolState? _curImageState;

		/// <summary>
		/// Symbol built by the last GetToolAtoms call; CommitOp dereferences it.
		/// </summary>
		private SmartSym? _lastSym;

		public ImageToolProvider(
			IAppMngr appMngr,
			MpsMediaCacheManager mediaCacheManager,
			SymbolDownloadService smartSymImageDownloader,
			IAsyncTaskTracker asyncTaskTracker,
			IAtomCommander atomCommandService,
			ITranslationService translationService,
			DesignMode designMode
		)
		{
			_appMngr = appMngr;
			_mediaCacheManager = mediaCacheManager;
			_smartSymImageDownloader = smartSymImageDownloader;
			_asyncTaskTracker = asyncTaskTracker;
			_atomCommandService = atomCommandService;
			_translationService = translationService;
			_designMode = designMode;
		}

		public void SetCurrentImage(string id, string? name, byte[] data, string fullUrl)
		{
			// The same id and name keep the current state and link. Null data also returns,
			// leaving any previous state in place.
			if (id == _curImageState?.Id && name == _curImageState?.Name)
				return;

			if (data == null)
				return;

			// Disposes the previous preview link before a new one replaces it.
			CancelOp();

			var imageLink = _mediaCacheManager.CreateTempEmbeddedDataLink(data, FileType.Image);
			_curImageState = new ImageToolState(id, name, fullUrl, imageLink);
		}

		/// <summary>
		/// Precondition: GetToolAtoms has run since the last clear, because _lastSym is
		/// dereferenced without a check. A disposed symbol takes the cancel path, which disposes
		/// the link. Otherwise the download is queued, and ClearState drops the references without
		/// disposing the link.
		/// </summary>
		public void CommitOp()
		{
			if (!_lastSym!.IsDisposed)
				_asyncTaskTracker.TrackTask(ct => DownloadImage(
					_lastSym!,
					_curImageState!,
					ct,
					_atomCommandService,
					_smartSymImageDownloader,
					_designMode,
					_mediaCacheManager
				));
			else
				CancelOp();
			ClearState();
		}

		private async Task DownloadImage(
			SmartSym smartSym,
			ImageToolState imageState,
			CancellationToken ct,
			IAtomCommander atomCommandService,
			SymbolDownloadService smartSymImageDownloader,
			DesignMode designMode,
			MpsMediaCacheManager mediaCacheManager
		)
		{
			// Each report first checks that the symbol is still alive. It also checks that the
			// symbol still points at this preview's temporary identifier. A symbol showing another
			// reference while the link hasn't committed ends the download with
			// OperationCanceledException.
			var progress = new DebouncedProgressCallback<FileDownloaderProgress>(
				100,
				p =>
				{
					if (smartSym.IsDisposed)
						throw new OperationCanceledException();
					if (smartSym.SymbolId != imageState.EmbeddingLink.TempIdentifier && !imageState.EmbeddingLink.DidCommit)
						throw new OperationCanceledException();

					atomCommandService.SendCommandAsync(new ContentProgressCommand(smartSym.UniqueId, p.Progress));
				}
			);
			try
			{
				await smartSymImageDownloader.DownloadImage(
					imageState.ImageUrl!,
					smartSym,
					imageState.EmbeddingLink,
					ct,
					progress
				);
				progress.FlushLastReport();
				atomCommandService.SendCommandAsync(new ContentProgressCommand(smartSym.UniqueId, AtomContentProgressState.Complete));
				designMode.SelectionChangeNotify();
			}
			catch
			{
				// Every exception, cancellation included, lands here. A still-live symbol switches
				// to the placeholder. The old reference is detached before it is disposed, so the
				// symbol never holds a disposed reference.
				if (!smartSym.IsDisposed)
				{
					var unavailablePlaceholder = SymbolDownloadService.CreateImageUnavailablePlaceholder(mediaCacheManager);
					if (unavailablePlaceholder != null)
					{
						var oldRef = smartSym.SymbolRef;
						smartSym.SymbolRef = null!;
						oldRef?.Dispose();
						smartSym.SymbolRef = unavailablePlaceholder;
						designMode.SelectionChangeNotify();
					}
				}
				// Complete is sent on both paths, so the atom always receives a final progress
				// state.
				atomCommandService.SendCommandAsync(new ContentProgressCommand(smartSym.UniqueId, AtomContentProgressState.Complete));
			}
		}

		public void CancelOp()
		{
			_curImageState?.EmbeddingLink?.Dispose();
			ClearState();
		}

		private void ClearState()
		{
			_lastSym = null;
			_curImageState = null;
		}

		public ToolItem[] GetToolAtoms(MainWindow mainWindow)
		{
			return GetToolAtoms(mainWindow, true);
		}

		/// <summary>
		/// Precondition: SetCurrentImage has stored state. Each call builds a new 100 by 100 symbol
		/// labelled with the image name, or an empty label when there is none, and replaces
		/// _lastSym.
		/// </summary>
		private ToolItem[] GetToolAtoms(MainWindow mainWindow, bool center)
		{
			SymbolReference symbolRef = new SymbolReference(_curImageState!.EmbeddingLink!.TempIdentifier, 0, _mediaCacheManager);
			SmartSym smartSym = new SmartSym(mainWindow, new System.Drawing.Rectangle(0, 0, 100, 100), symbolRef, _curImageState.Name??"",
				SmartSymLayout.BottomCenter, _appMngr.Themes.Default.DefaultTextFormatting);
			smartSym.GenerateUniqueId();
			smartSym.Name = _translationService.Translate(new Common.NetStandard.RubiconInterface.TranslatableString("editor.friendlyObjectName." + smartSym.FriendlyObjectName, smartSym.FriendlyObjectName));
			_lastSym = smartSym;

			ToolItem[] toolItems =
			{
				new ToolItem { TargetAtom = smartSym }
			};

			// Offsets by half the bounding box to centre the atom on its placement point, e.g. a
			// 100 by 100 box gives (-50, -50); integer division makes a width of 101 give -50 too.
			if (center)
				toolItems[0].AtomOffset = new System.Drawing.Point(-toolItems[0].TargetAtom.BoundingBox.Width / 2, -toolItems[0].TargetAtom.BoundingBox.Height / 2);

			return toolItems;
		}
	}

	/// <summary>
	/// Immutable record of the selected image: id and name for change detection, the URL to
	/// download, and the temporary link.
	/// </summary>
	internal class ImageToolState
	{
		public ImageToolState(string id, string? name, string imageUrl, ITempEmbeddingLink embeddingLink)
		{
			Id = id;
			Name = name;
			ImageUrl = imageUrl;
			EmbeddingLink = embeddingLink;
		}

		public string Id { get; }
		public string? Name { get; }
		public string ImageUrl { get; }
		public ITempEmbeddingLink EmbeddingLink { get; }
	}
}
