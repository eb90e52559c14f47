using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;

namespace ProjectSys
{
	/// <summary>
	/// The media cache of an activity (record "Media"): one MpsMediaCacheFolder per kind of media,
	/// whose MediaDataRecords are counted by the references ("\R12\...") that the content adds.
	/// Media is named by reference names "KIND:name", e.g. "IMAGE:cat.png", "SOUND:hello" or
	/// "SYM:123" (a library symbol, embedded from the symbol library on commit).
	/// </summary>
	public class MpsMediaCacheManager : SortedDataFolder
	{
		[Flags]
		public enum CommitResult
		{
			NoChange = 0,
			Added = 1,
			Removed = 2,
		}

		private sealed class MediaKind
		{
			public MediaKind(string prefix, string folderName, FileType fileType, string defaultExt)
			{
				Prefix = prefix;
				FolderName = folderName;
				FileType = fileType;
				DefaultExt = defaultExt;
			}
			public readonly string Prefix;
			public readonly string FolderName;
			public readonly FileType FileType;
			public readonly string DefaultExt;
		}

		private static readonly MediaKind Images = new MediaKind("IMAGE", "Images", FileType.Image, ".png");
		private static readonly MediaKind Sounds = new MediaKind("SOUND", "Sounds", FileType.Audio, ".wav");
		private static readonly MediaKind Videos = new MediaKind("VIDEO", "Videos", FileType.Video, ".mp4");
		private static readonly MediaKind Recordings = new MediaKind("REC", "Recordings", FileType.BMS_Recording, ".wav");
		private static readonly MediaKind Data = new MediaKind("DATA", "Data", FileType.Unknown, "");
		private static readonly MediaKind Symbols = new MediaKind("SYM", "Symbols", FileType.Text, "");
		private static readonly MediaKind[] _kinds = { Images, Sounds, Videos, Recordings, Data, Symbols };

		/// <summary>
		/// The reference that holds newly embedded media until content that uses it adds its own
		/// (the page that uses it is saved); media still held at the next open is dropped by the
		/// first commit, as the page that was to use it was not saved.
		/// </summary>
		internal const string HeldRefId = "\u25A0NEW";

		private string _extractFolder;

		public override int ObjectTypeID => (int)MpsObjectType.MediaCacheMngr;

		/// <summary>
		/// While set, CommitReferences() commits nothing, so references can be rebuilt first.
		/// </summary>
		public bool PendCommits { get; set; }

		/// <summary>
		/// When set, references to media the cache does not hold and failed commits are written here.
		/// </summary>
		public StreamWriter LogWriter { get; set; }

		public MpsMediaCacheManager() : base("Media")
		{
		}

		#region Reference names

		public string FileTypeToRefName(FileType fileType)
		{
			return KindOf(fileType).Prefix;
		}

		private static MediaKind KindOf(FileType fileType)
		{
			switch (fileType)
			{
				case FileType.Image:
				case FileType.RasterImage:
				case FileType.VectorImage:	return Images;
				case FileType.Audio:		return Sounds;
				case FileType.Video:		return Videos;
				case FileType.BMS_Recording:return Recordings;
				case FileType.Text:
				case FileType.Symbol:		return Symbols;
				default:					return Data;
			}
		}

		/// <summary>
		/// Splits "KIND:name" into its kind and name. A library identifier such as "lib::SYM:12"
		/// counts as a symbol named by the whole identifier.
		/// </summary>
		private static bool ParseRefName(string refName, out MediaKind kind, out string name)
		{
			kind = null;
			name = null;
			if (string.IsNullOrEmpty(refName))
				return false;
			int colon = refName.IndexOf(':');
			if (colon > 0 && colon < refName.Length - 1 && refName[colon + 1] != ':')
			{
				string prefix = refName.Substring(0, colon);
				kind = _kinds.FirstOrDefault(k => string.Equals(k.Prefix, prefix, StringComparison.OrdinalIgnoreCase));
				name = refName.Substring(colon + 1);
			}
			else if (refName.Contains("::"))
			{
				kind = Symbols;
				name = refName;
			}
			return kind != null;
		}

		private static string ToRefName(MediaKind kind, string name) => kind.Prefix + ":" + name;

		public bool IsSymbolReference(string refName)
		{
			return ParseRefName(refName, out var kind, out _) && kind == Symbols;
		}

		#endregion

		#region Records

		private MpsMediaCacheFolder GetCacheFolder(MediaKind kind, bool create)
		{
			var folder = GetRecord(kind.FolderName) as MpsMediaCacheFolder;
			if (folder == null && create)
			{
				folder = new MpsMediaCacheFolder(kind.FileType, kind.FolderName);
				Add(folder);
			}
			return folder;
		}

		private IEnumerable<MpsMediaCacheFolder> CacheFolders => this.OfType<MpsMediaCacheFolder>();

		/// <summary>
		/// The record a reference name stands for, or null; name is its name in its folder.
		/// </summary>
		public MediaDataRecord GetRecordByRefName(string refName, out string name)
		{
			if (!ParseRefName(refName, out var kind, out name))
				return null;
			return GetCacheFolder(kind, false)?.GetRecord(name) as MediaDataRecord;
		}

		/// <summary>
		/// The records of one kind (prefix as FileTypeToRefName gives it) with this name, or null
		/// when there are none.
		/// </summary>
		public IList<MediaDataRecord> GetRecords(string refPrefix, string name)
		{
			MediaKind kind = _kinds.FirstOrDefault(k => string.Equals(k.Prefix, refPrefix, StringComparison.OrdinalIgnoreCase));
			MpsMediaCacheFolder folder = kind == null ? null : GetCacheFolder(kind, false);
			if (folder == null)
				return null;
			var records = folder.GetRecords(recName => string.Equals(recName, name, StringComparison.OrdinalIgnoreCase))
				.OfType<MediaDataRecord>().ToList();
			return records.Count > 0 ? records : null;
		}

		#endregion

		#region References

		/// <summary>
		/// Counts a reference (refId, a content path) to the media named refName. Library symbols
		/// get a record on their first reference; other media must already be embedded.
		/// </summary>
		public bool AddReference(string refName, string refId)
		{
			if (!ParseRefName(refName, out var kind, out var name) || string.IsNullOrEmpty(refId))
				return false;
			MpsMediaCacheFolder folder = GetCacheFolder(kind, kind == Symbols);
			bool added = false;
			if (folder != null)
			{
				if (folder.GetRecord(name) is MediaDataRecord)
					added = folder.AddReference(name, null, (string)null, kind.FileType, refId);
				else if (kind == Symbols)
					added = folder.AddReference(name, refName, (string)null, FileType.Text, refId);
			}
			if (!added)
				LogWriter?.WriteLine("Missing media '{0}' referenced by '{1}'", refName, refId);
			else
				folder.RemoveReference(name, HeldRefId);
			return added;
		}

		public bool RemoveReferenceBranch(string refIdStartsWith)
		{
			bool success = true;
			foreach (var folder in CacheFolders)
			{
				if (!folder.RemoveReferenceBranch(refIdStartsWith))
					success = false;
			}
			return success;
		}

		public void ClearAllReferences()
		{
			foreach (var folder in CacheFolders)
			{
				foreach (var record in folder.OfType<MediaDataRecord>())
					record.ClearAllReferences();
			}
		}

		public bool CommitReferences()
		{
			return CommitReferences(out _);
		}

		/// <summary>
		/// Embeds the media that gained references and deletes the media left with none; does
		/// nothing while PendCommits is set.
		/// </summary>
		public bool CommitReferences(out CommitResult result)
		{
			result = CommitResult.NoChange;
			if (PendCommits)
				return true;
			bool success = true;
			foreach (var folder in CacheFolders.ToList())
			{
				if (!folder.CommitReferences(out var folderResult))
				{
					success = false;
					LogWriter?.WriteLine("Committing media folder '{0}' failed", folder.Name);
				}
				result |= folderResult;
			}
			return success;
		}

		#endregion

		#region Embedding

		public string CreateEmbeddedLink(string fileName)
		{
			return CreateEmbeddedLink(fileName, null, EmbeddingLinkCreateOptions.None);
		}

		public string CreateEmbeddedLink(string fileName, string name, EmbeddingLinkCreateOptions options)
		{
			return CreateEmbeddedLink(fileName, name, null, options);
		}

		public string CreateEmbeddedLink(string fileName, string name, string mediaName, EmbeddingLinkCreateOptions options)
		{
			return EmbedFile(fileName, name, mediaName, FileExtensionManager.GetFileType(fileName), options);
		}

		/// <summary>
		/// Embeds a file and returns its reference name ("KIND:name"): the record that already
		/// holds the same content is reused, and with KeepExisting so is a record of that name.
		/// Returns null when the file cannot be read.
		/// </summary>
		internal string EmbedFile(string fileName, string name, string mediaName, FileType fileType, EmbeddingLinkCreateOptions options)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
				return null;
			MediaKind kind = KindOf(fileType);
			MpsMediaCacheFolder folder = GetCacheFolder(kind, true);
			if (string.IsNullOrEmpty(name))
				name = Path.GetFileName(fileName);
			if (string.IsNullOrEmpty(Path.GetExtension(name)))
				name += Path.GetExtension(fileName);
			mediaName ??= MediaDataRecord.CreateMediaNameForFile(fileName);
			string mediaUid = MediaDataRecord.CreateMediaUid(mediaName, MediaDataRecord.GetCheckSum(fileName));

			if (folder.GetRecord(name) is MediaDataRecord named &&
				((options & EmbeddingLinkCreateOptions.KeepExisting) != 0 || string.Equals(named.GetMediaUid(), mediaUid, StringComparison.OrdinalIgnoreCase)))
				return ToRefName(kind, named.Name);
			MediaDataRecord same = folder.GetRecordByMediaUid(mediaUid);
			if (same != null && same.FirstParent == folder)
				return ToRefName(kind, same.Name);

			var record = new MediaDataRecord(folder.GenerateUniqueName(name), mediaName, fileName, kind.FileType, HeldRefId);
			record.ComputeCheckSum();
			return AddEmbedded(folder, kind, record, () => record.SaveFile(fileName));
		}

		public string CreateEmbeddedDataLink(byte[] data, FileType fileType)
		{
			return CreateEmbeddedDataLink(data, null, fileType);
		}

		/// <summary>
		/// Embeds data under a name (a new unique name when none is given) and returns its reference
		/// name.
		/// </summary>
		public string CreateEmbeddedDataLink(byte[] data, string name, FileType fileType)
		{
			if (data == null)
				return null;
			MediaKind kind = KindOf(fileType);
			MpsMediaCacheFolder folder = GetCacheFolder(kind, true);
			string mediaName = MediaDataRecord.CreateMediaNameForData(data);
			name = string.IsNullOrEmpty(name) ? NewName(kind) : folder.GenerateUniqueName(name);
			var record = new MediaDataRecord(name, mediaName, data, kind.FileType, HeldRefId);
			return AddEmbedded(folder, kind, record, () => record.SaveBytes(data, 0, RecordCompressionEnum.None, null));
		}

		public ITempEmbeddingLink CreateTempEmbeddedDataLink(byte[] data, FileType fileType)
		{
			string tempId = CreateEmbeddedDataLink(data, null, fileType);
			return tempId == null ? null : new TempEmbeddingLink(this, tempId, fileType);
		}

		/// <summary>
		/// Stores an image as a new image record and returns its reference name ("IMAGE:name").
		/// </summary>
		public string CreateLinkedImage(IImage image, string name = null)
		{
			if (image == null)
				return null;
			MpsMediaCacheFolder folder = GetCacheFolder(Images, true);
			name = string.IsNullOrEmpty(name) ? NewName(Images) : folder.GenerateUniqueName(name);
			var record = new MediaDataRecord(name, name, (string)null, Images.FileType, HeldRefId);
			return AddEmbedded(folder, Images, record, () => record.SaveImage(image, 0));
		}

		/// <summary>
		/// The image record of this name, stored from the image when there is none yet.
		/// </summary>
		public string CreateLinkedImageIfNecessary(IImage image, string name)
		{
			if (!string.IsNullOrEmpty(name) && GetCacheFolder(Images, false)?.GetRecord(name) is MediaDataRecord)
				return ToRefName(Images, name);
			return CreateLinkedImage(image, name);
		}

		private string NewName(MediaKind kind)
		{
			return Guid.NewGuid().ToString("N") + kind.DefaultExt;
		}

		private static string AddEmbedded(MpsMediaCacheFolder folder, MediaKind kind, MediaDataRecord record, Func<bool> embed)
		{
			folder.Add(record);
			if (!embed())
			{
				folder.Remove(record);
				return null;
			}
			return ToRefName(kind, record.Name);
		}

		/// <summary>
		/// Copies the media records of another cache that this one does not hold yet (by name).
		/// </summary>
		internal void ImportFrom(MpsMediaCacheManager from)
		{
			foreach (var srcFolder in from.CacheFolders)
			{
				MediaKind kind = _kinds.FirstOrDefault(k => string.Equals(k.FolderName, srcFolder.Name, StringComparison.OrdinalIgnoreCase));
				MpsMediaCacheFolder folder = kind != null ? GetCacheFolder(kind, true) : GetRecord(srcFolder.Name) as MpsMediaCacheFolder;
				if (folder == null)
				{
					srcFolder.CopyTo(this);
					continue;
				}
				foreach (var record in srcFolder.OfType<MediaDataRecord>().ToList())
				{
					if (folder.GetRecord(record.Name) == null)
						record.CopyTo(folder);
				}
			}
		}

		#endregion

		#region Loading

		public bool HasImageAvailable(string refName)
		{
			MediaDataRecord record = GetRecordByRefName(refName, out _);
			if (record != null && record.AltStreamCount > 0)
				return true;
			return IsSymbolReference(refName) && LWDataManager.LanguageManager != null && LWDataManager.LanguageManager.HasSymbolRecord(refName);
		}

		/// <summary>
		/// The images (frames) embedded for a reference name, or null.
		/// </summary>
		public IImage[] LoadImages(string refName)
		{
			MediaDataRecord record = GetRecordByRefName(refName, out _);
			if (record == null || record.AltStreamCount == 0)
				return null;
			var images = new List<IImage>(record.AltStreamCount);
			for (int i = 0; i < record.AltStreamCount; i++)
			{
				IImage image = record.LoadImage(i);
				if (image != null)
					images.Add(image);
			}
			return images.Count > 0 ? images.ToArray() : null;
		}

		/// <summary>
		/// The first image of a reference name, from the cache or else the symbol library.
		/// </summary>
		public IImage LoadImage(string refName)
		{
			IImage[] images = NativeImageFallback.Load(refName, LoadImages, id => LWDataManager.LanguageManager?.GetImages(id));
			if (images == null || images.Length == 0)
				return null;
			for (int i = 1; i < images.Length; i++)
				images[i]?.Dispose();
			return images[0];
		}

		/// <summary>
		/// A file that holds the media of a reference name (written out once per open file), for
		/// players that need a file; a name that is not a reference name is returned as given, and
		/// null when the media is missing.
		/// </summary>
		public string GetEmbeddedFileName(string refName)
		{
			if (!ParseRefName(refName, out var kind, out _))
				return refName;
			MediaDataRecord record = GetRecordByRefName(refName, out string name);
			DataRecord.AltStream stream = record?.GetAltStream(0);
			if (stream == null)
				return null;
			string ext = Path.GetExtension(name);
			if (string.IsNullOrEmpty(ext))
				ext = kind.DefaultExt;
			_extractFolder ??= Path.Combine(Path.GetTempPath(), "MpsMedia", Guid.NewGuid().ToString("N"));
			string path = Path.Combine(_extractFolder, "R" + record.RecordID + ext);
			if (!File.Exists(path))
			{
				Directory.CreateDirectory(_extractFolder);
				bool written = stream.Load((reader, tag) =>
				{
					using (var file = File.Create(path))
						reader.BaseStream.CopyTo(file);
					return true;
				});
				if (!written)
					return null;
			}
			return path;
		}

		internal void DeleteExtractedFiles()
		{
			if (_extractFolder == null)
				return;
			try
			{
				if (Directory.Exists(_extractFolder))
					Directory.Delete(_extractFolder, true);
			}
			catch (IOException)
			{
				// a player may still hold a file open; the temp folder is left behind then
			}
			catch (UnauthorizedAccessException)
			{
			}
			_extractFolder = null;
		}

		#endregion

		/// <summary>
		/// Media embedded ahead of use (e.g. while a download runs): its hold is dropped when the link
		/// is disposed, unless Commit() kept the media or Commit kept it with
		/// EmbeddingLinkCreateOptions.TempFile.
		/// </summary>
		private sealed class TempEmbeddingLink : ITempEmbeddingLink
		{
			private readonly MpsMediaCacheManager _manager;
			private readonly FileType _fileType;
			private bool _keepTemp;
			private bool _disposed;

			public TempEmbeddingLink(MpsMediaCacheManager manager, string tempIdentifier, FileType fileType)
			{
				_manager = manager;
				_fileType = fileType;
				TempIdentifier = tempIdentifier;
			}

			public MpsMediaCacheManager MediaCacheManager => _manager;
			public string TempIdentifier { get; }
			public bool DidCommit { get; private set; }

			public string Commit()
			{
				DidCommit = _keepTemp = true;
				return TempIdentifier;
			}

			public string Commit(byte[] data)
			{
				string id = _manager.CreateEmbeddedDataLink(data, null, _fileType);
				DidCommit = id != null;
				return id;
			}

			public string Commit(string fileName, EmbeddingLinkCreateOptions options)
			{
				string id = _manager.CreateEmbeddedLink(fileName, null, options);
				DidCommit = id != null;
				if ((options & EmbeddingLinkCreateOptions.TempFile) != 0)
					_keepTemp = true;
				return id;
			}

			public void Dispose()
			{
				if (_disposed)
					return;
				_disposed = true;
				if (!_keepTemp)
					_manager.GetRecordByRefName(TempIdentifier, out _)?.RemoveReference(HeldRefId);
			}
		}
	}

	public static class MpsMediaCacheManagerExtensions
	{
		/// <summary>
		/// Embeds a file as the given kind of media. An extension method, so that a literal 0 as
		/// the third argument still binds to the EmbeddingLinkCreateOptions overload.
		/// </summary>
		public static string CreateEmbeddedLink(this MpsMediaCacheManager manager, string fileName, string name, FileType fileType)
		{
			return manager.EmbedFile(fileName, name, null, fileType, EmbeddingLinkCreateOptions.None);
		}
	}
}
