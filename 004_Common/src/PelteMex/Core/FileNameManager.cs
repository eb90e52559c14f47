using System.Collections.Generic;
using System.IO;

namespace PelteMex.Core
{
	/// <summary>Provides information about a specific file type.</summary>
	public class FileExtInfo
	{
		private FileType							_fileType;
		private string							_friendlyName;
		private string[]							_extList;
		private int								_dfltExt;

		/// <summary>Gets the identifier</summary>
		public FileType FileType
		{
			get
			{
				return _fileType;
			}
		}

		/// <summary>Gets a friendly name for this file format</summary>
		public string FriendlyName
		{
			get
			{
				return _friendlyName;
			}
		}

		/// <summary>Gets a list of associated extensions</summary>
		public string[] ExtensionList
		{
			get
			{
				return _extList;
			}
		}

		/// <summary>Gets the default extension</summary>
		public string DefaultExtension
		{
			get
			{
				return _extList[_dfltExt];
			}
		}

		private FileExtInfo()
		{
		}

		public FileExtInfo(FileType fileType, string friendlyName, string[] extensionList, int dfltExt)
		{
			_fileType = fileType;
			_friendlyName = friendlyName;
			_extList = extensionList;
			_dfltExt = dfltExt;
			if (_dfltExt < 0)
			{
				_dfltExt = 0;
			}
			else if (_dfltExt >= _extList.Length - 1)
			{
				_dfltExt = _extList.Length - 1;
			}
		}

		public FileExtInfo(FileType fileType, string friendlyName, string[] extensionList)
			: this(fileType, friendlyName, extensionList, 0)
		{
		}

		public FileExtInfo(FileType fileType, string friendlyName, string extension)
			: this(fileType, friendlyName, new string[] {extension}, 0)
		{
		}

		/// <summary>
		/// Is this a valid extension for this file type?
		/// </summary>
		/// <param name="extension">.jpg</param>
		/// <returns>True on success</returns>
		public bool HasExtension(string extension)
		{
			foreach (string s in _extList)
			{
				// Extensions are compared with the leading dot and ignoring case, so ".JPG"
				// matches ".jpg" but "jpg" does not.
				if (string.Equals(extension, s, System.StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>Get the filter string for a Windows file dialog open or save dialog.</summary>
		/// <param name="includeAllFiles">True if you want to include the *.* option in the dialog</param>
		/// <returns>Text Files (*.txt)|*.txt|All files (*.*)|*.*</returns>
		public string GetWinFileDlgFilter(bool includeAllFiles)
		{
			string exts = "";
			for(int i = 0; i < ExtensionList.Length; i++)
			{
				exts += (i == 0)? "*" : ";*";
				exts += ExtensionList[i];
			}

			// The format filter is in the form "Text Files (*.txt)|*.txt" or "Image Files (*.bmp;*.jpg)|*.bmp;*.jpg".
			string ret = $"{FriendlyName}s ({exts})|{exts}";
			if (includeAllFiles)
				ret += "|All files (*.*)|*.*";

			return ret;
		}
	}

	/// <summary>
	/// Manages available file extensions in the project
	/// </summary>
	public static class FileExtensionManager
	{
		/// <summary>
		/// Enumerate over the available file types
		/// </summary>
		/// <returns>Enumerates over the available file types</returns>
		public static IEnumerable<FileExtInfo> EnumExtensions()
		{
			foreach (FileExtInfo extInfo in _extList)
			{
				yield return extInfo;
			}
		}

		/// <summary>Gets the file information for a particular file type</summary>
		public static FileExtInfo GetFileInfo(FileType type)
		{
			// Indexing by the enum value requires _extList to be in exactly FileType declaration
			// order with one entry per value.
			return _extList[(int)type];
		}

		/// <summary>Gets the file extension info for fileName</summary>
		public static FileExtInfo GetFileInfo(string fileName)
		{
			return GetFileInfo(GetFileType(fileName));
		}

		/// <summary>Tests if type is associated with fileName</summary>
		public static bool IsFileType(FileType type, string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return type == FileType.Unknown;
			}
			string ext = System.IO.Path.GetExtension(fileName);
			if (string.IsNullOrEmpty(ext))
			{
				return type == FileType.Unknown;
			}
			// The first entry with a matching type is used, which is why each type must appear
			// only once in the list.
			foreach (FileExtInfo fi in _extList)
			{
				if (fi.FileType == type)
					return fi.HasExtension(ext);
			}
			return false;
		}

		/// <summary>Gets the file type for file name</summary>
		public static FileType GetFileType(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return FileType.Unknown;
			}
			string ext = System.IO.Path.GetExtension(fileName);
			if (string.IsNullOrEmpty(ext))
			{
				return FileType.Unknown;
			}
			// The first list entry containing the extension wins, so ".jpg" resolves to Image, not
			// RasterImage, and ".bptf" to BMS_ProjectTemplate; reordering entries changes the
			// result.
			foreach (FileExtInfo fi in _extList)
			{
				if (fi.HasExtension(ext))
				{
					return fi.FileType;
				}
			}
			return FileType.Unknown;
		}

		/// <summary>Returns the friendly name corresponding to file type</summary>
		public static string GetFriendlyName(FileType type)
		{
			return _extList[(int)type].FriendlyName;
		}

		/// <summary>Returns the default extension for file type</summary>
		public static string GetDefaultExtension(FileType type)
		{
			return _extList[(int)type].DefaultExtension;
		}

		/// <summary>Get the filter string for a Windows file dialog open or save dialog.</summary>
		/// <returns>Text Files (*.txt)|*.txt</returns>
		public static string GetWinFileDlgFilter(FileType type)
		{
			return _extList[(int)type].GetWinFileDlgFilter(false);
		}

		/// <summary>Get the filter string for a Windows file dialog open or save dialog.</summary>
		/// <param name="includeAllFiles">True if you want to include the *.* option in the dialog</param>
		/// <returns>Text Files (*.txt)|*.txt|All files (*.*)|*.*</returns>
		public static string GetWinFileDlgFilter(FileType type, bool includeAllFiles)
		{
			return _extList[(int)type].GetWinFileDlgFilter(includeAllFiles);
		}

		/// <summary>Each file type must be listed here and not repeated.</summary>
		private static FileExtInfo[] _extList =
		{
			new FileExtInfo(FileType.All, "All File", "*"),
			new FileExtInfo(FileType.Image, "Image File", new string[] {".bmp", ".jpg", ".jpeg", ".png", ".gif", ".emf", ".wmf"}),
			new FileExtInfo(FileType.RasterImage, "Raster Image File", new string[] {".bmp", ".jpg", ".jpeg", ".png", ".gif"}),
			new FileExtInfo(FileType.VectorImage, "Vector Image File", new string[] {".emf", ".wmf"}),
			new FileExtInfo(FileType.Video, "Video File", new string[] {".mpeg", ".mpg", ".avi", ".wmv", ".mp4"}),
			new FileExtInfo(FileType.Audio, "Audio File", new string[] {".mp3", ".wma", ".wav", ".m4a"}),
			new FileExtInfo(FileType.Text, "Text File", ".txt"),
			new FileExtInfo(FileType.Symbol, "Symbol File", ".symbol"),
			new FileExtInfo(FileType.BMS_Project, "Boardmaker Project File", ".bpf"),
			new FileExtInfo(FileType.BMS_StandAlone, "Boardmaker Paid Content File", ".bpcf"),
			new FileExtInfo(FileType.BMS_ProjectTemplate, "Boardmaker Project Template File", ".bptf"),
			new FileExtInfo(FileType.BMS_SampleTemplate, "Boardmaker Sample Template File", ".bstf"),
			new FileExtInfo(FileType.BMS_AllTemplates, "Boardmaker Template File", new string[] {".bptf", ".bstf"}),
			new FileExtInfo(FileType.BMS_AllProjectsAndTemplates, "Boardmaker Project or Template File", new string[] {".bpf", ".bptf", ".bstf"}),
			new FileExtInfo(FileType.BMS_Page, "Boardmaker Page File", new string[] {".bgf", ".pgx"}),
			new FileExtInfo(FileType.BMS_Macro, "Boardmaker Macro File", ".bmf"),
			new FileExtInfo(FileType.BMS_Gadget, "Boardmaker Gadget File", ".bmg"),
			new FileExtInfo(FileType.BMS_Recording, "Boardmaker Recording File", ".brf"),
			new FileExtInfo(FileType.BM_AllBoardmakerFamilyFiles, "Boardmaker v5/v6 File", new string[] { ".bm2", ".zbp", ".zip" }),
			new FileExtInfo(FileType.Executable, "Executable File", ".exe"),
			new FileExtInfo(FileType.WordList, "Word List", ".words"),
			new FileExtInfo(FileType.PhraseList, "Phrase List", ".phr"),
			new FileExtInfo(FileType.Package, "Package List", ".pkg"),
			new FileExtInfo(FileType.FireFoxPart, "FireFox Part", ".part"),
			new FileExtInfo(FileType.Unknown, "Unknown File", "")
		};
	}
}
