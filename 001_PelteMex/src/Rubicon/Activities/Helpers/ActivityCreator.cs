/*
 * Builds a new activity file from a CreateActivityInfo and returns it loaded in an
 * ActivityManager. The target path is first given the default extension for the project type and
 * refused if a file already exists there. Then MpsManager creates the project, a fresh
 * ActivityManager loads it in design mode, an optional first page is added, and the root project
 * is stamped with its source type and template size. Any failure is logged, both managers are
 * disposed, and a TranslatableException is thrown. On success the caller owns the returned manager
 * and must dispose it.
 */
using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Activities.Models;
using ProjectSys;
using Microsoft.Extensions.Logging;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.Rubicon.Activities.Helpers;

public class ActivityCreator : IActivityCreator
{
    private const int INDEX_SAVE_PROJECT = 16;

    private readonly IAppMngr _appMngr;
    private readonly Func<ActivityManager> _activityManagerFactory;
    private readonly IPathConfig _paths;
    private readonly ILoggerFactory _loggerFactory;

    public ActivityCreator(IAppMngr appMngr,
        Func<ActivityManager> activityManagerFactory,
        IPathConfig paths,
        ILoggerFactory loggerFactory)
    {
        _appMngr = appMngr;
        _activityManagerFactory = activityManagerFactory;
        _paths = paths;
        _loggerFactory = loggerFactory;
    }

    public ActivityManager CreateActivity(CreateActivityInfo activityInfo)
    {
        string filePath = activityInfo.TempFile;

        string curExtension = System.IO.Path.GetExtension(filePath);

        string extension = PelteMex.Core.FileExtensionManager.GetDefaultExtension(
            GetFileType(activityInfo.Type));
        // The comparison ignores case. A path whose extension differs keeps that extension and
        // gets the default appended after it, so both end up in the final name.
        if (string.IsNullOrEmpty(curExtension) ||
            !string.Equals(curExtension, extension, StringComparison.OrdinalIgnoreCase))
            filePath += extension;

        // This check runs after the extension fix-up, so it tests the name that will actually be
        // created.
        if (System.IO.File.Exists(filePath))
            throw new TranslatableException("newActivity.fileExists",
                new { fileName = filePath },
                "Filename " + filePath + " already exists");

        // Declared outside the try so the catch can dispose whichever of the two managers was
        // already created.
        MpsManager? projectManager = null;
        ActivityManager? activityManager = null;
        try
        {
            projectManager = MpsManager.CreateProjectManager(new NewProjectData()
            {
                DestFilename = filePath,
                SrcFilename = activityInfo.FromFileName,
                Type = activityInfo.Type,
            }, _loggerFactory);


            // Each call to the factory yields a new manager. The catch disposes it if a later step
            // fails.
            activityManager = _activityManagerFactory();
            activityManager.LoadActivityFromManager(projectManager, PelteMex.Atom.ApplicationMode.Design);

            int? pageId;
            if (activityInfo.CreateNewPage)
            {
                pageId = activityManager.AddPage(activityInfo.NewPageName, activityInfo.Size.Width, activityInfo.Size.Height);
                // The background is applied only when AddPage returned an id and a colour was
                // given. Save persists the colour change on the page.
                if (pageId != null && activityInfo.BackgroundColor != null)
                {
                    PelteMex.Atom.Page page = activityManager.OpenPageInternal(pageId.Value);
                    page.BgColor = new PelteMex.Themes.ThemeColorRef(activityInfo.BackgroundColor.Value);
                    page.Save();
                }
            }

            //Set activity meta-data
            projectManager.RootProject.Properties[ContentPropertyList.Type.SourceType] = "Print";
            // Stored as width, the letter x, then height; for example, 800 by 600 gives "800x600".
            // It is written whether or not a page was added.
            projectManager.RootProject.Properties[ContentPropertyList.Type.TemplateSize] = $"{activityInfo.Size.Width}x{activityInfo.Size.Height}";
            projectManager.RootProject.Save();

            //return new activity manager (make sure to dispose of it)
            return activityManager;
        }
        catch (Exception ex)
        {
            _loggerFactory.CreateLogger<ActivityCreator>().LogError(ex, "Failed to create ProjectMananger/Activity/Page.");
            activityManager?.Dispose();
            projectManager?.Dispose();
            // A FileNotFoundException is reported with the missing file's name. Every other
            // failure is reported against the normalized target path.
            if (ex is System.IO.FileNotFoundException fnfe)
                throw new TranslatableException("errors.fileNotFound",
                    new { path = fnfe.FileName },
                    "Could not find '" + fnfe.FileName + "'.");

            throw new TranslatableException("newActivity.errorCreatingFile",
                new { fileName = filePath },
                "Error creating '" + filePath + "'.");
        }
    }

    private string DefaultPath(ProjectFileType projectType)
    {
        // Return default location for new projects
        if (projectType == ProjectFileType.Project)
            return _appMngr.AppUI.AppStrings[INDEX_SAVE_PROJECT];
        // Default location for new "symbol" projects
        return _paths.UserTemplatesPath;
    }

    /// <summary>
    /// Only Project and Library map to their own file types. Every other ProjectFileType value
    /// falls through to Symbols.
    /// </summary>
    public static PelteMex.Core.FileType GetFileType(ProjectFileType projType)
    {
        if (projType == ProjectFileType.Project)
            return PelteMex.Core.FileType.Project;
        else if (projType == ProjectFileType.Library)
            return PelteMex.Core.FileType.Library;
        else 
            return PelteMex.Core.FileType.Symbols;
    }
}
