using System;
using System.IO;
using System.Linq;
using DataManager;
using Microsoft.Extensions.Logging;

namespace ProjectSys
{
	/// <summary>
	/// The activity file: a VFat container whose root folder holds the root project and the media
	/// cache ("Media"). Absolute record paths resolve from the root project.
	/// </summary>
	public class MpsManager : global::DataManager.DataManager
	{
		private MpsRootProject _rootProject;
		private MpsMediaCacheManager _mediaManager;

		// What a read-only open for the project properties loads: the folders down to the pages
		// and their streams (thumbnails).
		private static readonly int[] _propertyTypes =
		{
			(int)DataObjectType.RootFolder, (int)DataObjectType.AltStreamRec,
			(int)MpsObjectType.RootProject, (int)MpsObjectType.Project, (int)MpsObjectType.Page, (int)MpsObjectType.Gadget,
		};

		public MpsManager(ILogger logger) : base(logger)
		{
		}

		/// <summary>
		/// Creates the activity file DestFilename, as a copy of SrcFilename when one is given, and
		/// returns it open.
		/// </summary>
		public static MpsManager CreateProjectManager(NewProjectData data, ILoggerFactory loggerFactory)
		{
			if (!string.IsNullOrEmpty(data.SrcFilename))
				File.Copy(data.SrcFilename, data.DestFilename, false);
			var manager = new MpsManager(loggerFactory.CreateLogger<MpsManager>());
			try
			{
				manager.Open(data.DestFilename, FileAccess.ReadWrite);
				MpsRootProject root = manager.RootProject ?? throw new InvalidDataException("No root project in " + data.DestFilename);
				if (!string.IsNullOrEmpty(data.SrcFilename))
					root.Rename(Path.GetFileNameWithoutExtension(data.DestFilename));
				root.Properties[ContentPropertyList.Type.ProjectFileType] = data.Type.ToString();
				Version version = typeof(MpsManager).Assembly.GetName().Version;
				root.Properties[ContentPropertyList.Type.ContentVersion] = $"{version.Major}.{version.Minor}";
				root.Save();
				return manager;
			}
			catch
			{
				manager.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Opens the file read-only with only what its properties and thumbnail need.
		/// </summary>
		public void OpenForProjectPropertiesReadOnly(string fileName)
		{
			Open(fileName, FileAccess.Read, false, _propertyTypes);
		}

		protected override void Open(Stream fileStream, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool exists)
		{
			base.Open(fileStream, fileAccess, validateLoad, typesToLoad, exists);
			if (!exists)
			{
				// A new file gets its root project, named after the file, and its media cache.
				new MpsRootProject(Path.GetFileNameWithoutExtension(FullPath)).AddTo(RootFolder);
				_ = MediaManager;
			}
		}

		public override void Close()
		{
			_mediaManager?.DeleteExtractedFiles();
			_rootProject = null;
			_mediaManager = null;
			base.Close();
		}

		public MpsRootProject RootProject
		{
			get
			{
				if (_rootProject == null && RootFolder != null)
					_rootProject = RootFolder.OfType<MpsRootProject>().FirstOrDefault();
				return _rootProject;
			}
		}

		public override DataFolder DefaultFolder => (DataFolder)RootProject ?? RootFolder;

		/// <summary>
		/// The media cache of the file; a writable file without one gets one.
		/// </summary>
		public MpsMediaCacheManager MediaManager
		{
			get
			{
				if (_mediaManager == null && RootFolder != null)
				{
					_mediaManager = RootFolder.OfType<MpsMediaCacheManager>().FirstOrDefault();
					// Media still held from an earlier open was used by no saved page: the next commit drops it.
					_mediaManager?.RemoveReferenceBranch(MpsMediaCacheManager.HeldRefId);
					if (_mediaManager == null && _fileAccess != FileAccess.Read)
					{
						_mediaManager = new MpsMediaCacheManager();
						_mediaManager.AddTo(RootFolder);
					}
				}
				return _mediaManager;
			}
		}

		public MpsPage FindFirstPage(bool recurse)
		{
			return RootProject?.FirstPage(recurse);
		}

		/// <summary>
		/// The version ("major.minor") of the software that created the content; empty when unknown.
		/// </summary>
		public string GetContentVersion()
		{
			return RootProject?.Properties[ContentPropertyList.Type.ContentVersion] ?? "";
		}

		/// <summary>
		/// Copies the media records of another file that this one does not hold yet (by name).
		/// </summary>
		public void ImportMedia(MpsManager from)
		{
			if (from?.MediaManager == null || MediaManager == null)
				return;
			MediaManager.ImportFrom(from.MediaManager);
		}

		/// <summary>
		/// Adds the enums of another file's root project that this root project does not hold yet.
		/// </summary>
		public void ImportEnums(MpsManager from)
		{
			MpsRootProject root = RootProject;
			if (from?.RootProject == null || root == null)
				return;
			bool added = false;
			foreach (var enumItem in from.RootProject.GetEnums(false, true, false))
			{
				if (root.GetEnum(enumItem.Name, false) == null && root.AddEnum(enumItem))
					added = true;
			}
			if (added)
				root.VariableStore.SaveData();
		}

		/// <summary>
		/// The record factory over the project's object types.
		/// </summary>
		protected override DataRecord CreateRecord(int objectType)
		{
			switch ((MpsObjectType)objectType)
			{
				case MpsObjectType.RootProject:		return new MpsRootProject();
				case MpsObjectType.Project:			return new MpsProject();
				case MpsObjectType.SysFolder:		return new MpsSystemFolder();
				case MpsObjectType.UserFolder:		return new MpsUserFolder();
				case MpsObjectType.MediaCacheMngr:	return new MpsMediaCacheManager();
				case MpsObjectType.MediaCacheFolder:return new MpsMediaCacheFolder();
				case MpsObjectType.Page:			return new MpsPage();
				case MpsObjectType.Table:			return new MpsTable();
				case MpsObjectType.Macro:			return new MpsMacro();
				case MpsObjectType.VariableStore:	return new MpsVariableStore();
				case MpsObjectType.MediaCacheEntry:	return new MediaDataRecord();
				case MpsObjectType.Gadget:			return new MpsGadget();
				default:							return base.CreateRecord(objectType);
			}
		}
	}
}
