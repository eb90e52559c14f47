/*
 * Reads activity files from disk into ActivityInfo records and trees, and creates or renames
 * activities by passing the work to injected loader, creator and tree-builder services.
 * GetActivityInfo fills the path, timestamp and checksum fields from the file system first. It
 * then opens the project read-only for the thumbnail and properties, so a failed load still
 * returns a partial record. GetLocalActivityInfos applies it to each path that exists, while
 * Rename opens the project itself through MpsManager. ActivityProperties and ActivityCategory are
 * plain data holders with no behaviour of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.NetStandard;
using Common.NetStandard.Storage;
using DataManager;
using PelteMex.AseCore;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Exceptions;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Trace;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
	public class ActivityProperties
	{
		public string FileName { get; set; }
		public string Target { get; set; }
		public DateTime? CreatedAt { get; set; }
		public string CreatedBy { get; set; }
		public string CreatedWith { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public string ModifiedWith { get; set; }
		public string Description { get; set; }
		public string DeveloperKey { get; set; }
		public string Tags { get; set; }
		public string ProjectFileType { get; set; }
		public string ProjectOpenAction { get; set; }
		public string ProjectOpenActionWhen { get; set; }
		public string ProjectOpenPage { get; set; }
		public string HelpText { get; set; }
		public string ProjectOwner { get; set; }
		public string ProjectSku { get; set; }
		public string Version { get; set; }
		public string FromVersion { get; set; }
		public string FromFile { get; set; }
		public bool NonAccessible { get; set; }
		public string ContentVersion { get; set; }
		public string ProductId { get; set; }
		public string ProductUrl { get; set; }
		public bool HasCompletion { get; set; }
		public bool HasScore { get; set; }
		public bool HasPerfEvents { get; set; }
		public bool EmbedSymbols { get; set; }
		public bool SmallPageThumbnails { get; set; }
		public string? ThumbnailUrl { get; set; }
		public bool HasThumbnail { get; set; }

		public ActivityContentType ContentType { get; set; }
		public List<ActivityCategory> Categories { get; set; }
	}

	public class ActivityCategory
	{
		public string Category { get; set; }
		public string SubCategory { get; set; }
	}

	[RubiconObjectProxyable]
	public class ActivityService
	{
		private readonly IActivityLoader _loader;
		private readonly IActivityCreator _activityCreator;
		private readonly IActivityTreeNodeBuilder _activityTreeNodeBuilder;
		private readonly IFileOperations _fileOperations;
		private readonly ILogger<ActivityService> _logger;

		public ActivityService(IActivityLoader loader, IActivityCreator activityCreator,
			IActivityTreeNodeBuilder activityTreeNodeBuilder, IFileOperations fileOperations, ILogger<ActivityService> logger)
		{
			_loader = loader;
			_activityCreator = activityCreator;
			_activityTreeNodeBuilder = activityTreeNodeBuilder;
			_fileOperations = fileOperations;
			_logger = logger;
		}

		public ActivityInfo GetActivityInfo(string filename)
		{
			// These fields come from the path and the file system alone, so they are set even when
			// opening the project below throws.
			var activityInfo = new ActivityInfo
			{
				Name = Path.GetFileNameWithoutExtension(filename),
				Id = filename,
				FolderId = Path.GetDirectoryName(filename),
				LocalPath = filename,
				LastModified = File.GetLastWriteTimeUtc(filename),
				ContentRevision = _fileOperations.TryCalculateMD5(filename),
			};

			try
			{
				// The using declaration disposes the loaded project at the end of the try block,
				// after every value has been copied out of it.
				using var activity = _loader.LoadProjectPropertiesReadOnly(filename);
				var rootProject = activity.Value.RootProject;
				activityInfo.ThumbnailUrl = rootProject.LoadThumbnailRaw().ToImageDataUrl();
				activityInfo.Properties = rootProject.Properties.PropertyList;
				activityInfo.InteractionType = GetInteractionType(rootProject.Properties);
				activityInfo.IsPerformanceEnabled = GetIsPerformanceEnabled(rootProject.Properties);
			}
			catch (ActivityOpenException ex)
			{
				_logger.LogWarning(ex, "ActivityOpen failed for file {Filename}", filename);
				// Only this exception type sets OpenedSuccessfully to false; the general catch
				// below logs and returns the partial record without touching that flag.
				activityInfo.OpenedSuccessfully = false;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Unexpected error loading activity info for file {Filename}", filename);
			}

			return activityInfo;
		}

		public ActivityInfo[] GetLocalActivityInfos(string[] filePaths)
		{
			var activityInfos = new List<ActivityInfo>(filePaths.Length);
			foreach (var filePath in filePaths)
			{
				// Paths that do not exist are skipped, so the result can be shorter than the input
				// while keeping the order of the rest; three paths with the second missing give
				// two infos.
				if (File.Exists(filePath))
				{
					activityInfos.Add(GetActivityInfo(filePath));
				}
			}
			return [.. activityInfos];
		}

		public ActivityManager CreateActivity(CreateActivityInfo activityInfo)
		{
			return _activityCreator.CreateActivity(activityInfo);
		}

		public bool Rename(string origFileName, string newFileName)
		{
			bool result = true;
			using (var mgr = new MpsManager(_logger))
			{
				// The file is opened read-write and shared so that the root project can write the
				// new name through this manager.
				mgr.Open(origFileName, FileAccess.ReadWrite, share: true);
				// If the name already matches, nothing is written and the method returns true.
				if (mgr.RootProject.Name != newFileName)
				{
					result = mgr.RootProject.Rename(newFileName);
				}
				return result;
			}
		}

		public ActivityTreeNode GetActivityTree(string filename, bool includeThumbnails = true)
		{
			// The using declaration keeps the loaded project open until BuildTree has returned,
			// because the tree is built from its live root project.
			using var activity = _loader.LoadProjectPropertiesReadOnly(filename);
			return _activityTreeNodeBuilder.BuildTree(activity.Value.RootProject, setupOnly: false, includeThumbnails: includeThumbnails);
		}

		private static InteractionType GetInteractionType(ContentPropertyList properties)
		{
			// Any SKU other than "Onscreen" maps to Print, including "Print" itself, an unknown
			// value or null.
			string prop = properties[ContentPropertyList.Type.ProjectSku];
			return prop switch
			{
				"Print" => InteractionType.Print,
				"Onscreen" => InteractionType.Interactive,
				_ => InteractionType.Print,
			};
		}

		private static bool GetIsPerformanceEnabled(ContentPropertyList properties)
		{
			// The comparison is an ordinal, case-sensitive match against "True", so a stored
			// "true" or a missing value gives false.
			return properties[ContentPropertyList.Type.HasPerfEvents] == bool.TrueString;
		}
	}
}
