/*
 * Names the application's text values as consecutive integers from 0: company and title strings,
 * directory titles and paths, keys for recent projects and templates, help and guide locations,
 * and version and product strings.
 */
namespace PelteMex.AppManager
{
    public enum AppString
    {
        Company,
        FullAppTitle,
        AppTitle,
        AppTitleShared,
        ConnectAppTitle,
        ConnectDirTitle,
        ConnectProcName,
        ConnectExeName,
        GadgetsDirTitle,
        ProjectsDirTitle,
        TemplatesDirTitle,
        MediaDirTitle,
        RecentProjTemplatesKey,
        RecentPageTemplatesKey,
        RecentProjectsKey,
        DefaultUserDataDir,
        UserProjectsDir,
        UserGadgetsDir,
        DefaultSharedDataDir,
        SharedGadgetsDir,
        VersionNumber,
        SoundsDirTitle,
        UserRecordingsDir,
        TextFilesDirTitle,
        UserTextFilesDir,
        OnlineHelpURL,
        SharedSoundsDir,
        CopywriteNotice,
        HelpFileUri,
        SoftwareGuide,
        RecordingsDirTitle,
        VideosDirTitle,
        SharedVideosDir,
        DocumentationDirTitle,
        SharedDocsDir,
        StandaloneDirTitle,
        StandaloneDir,
        ProductVersionNumber,
        ProductName,
        /// <summary>
        /// This last member's value is 39, the number of names before it, so it can serve as a
        /// count. Inserting a name above it shifts it and every later value.
        /// </summary>
        MAX_AppStrings
    }
}
