/*
 * Builds a support package through the page protocol. It reads the host's path configuration, then
 * writes a log line, an editor settings file and an activity list where the page keeps them.
 * DiagnosticsService then builds the package and saves it. The assertions pin the entry order
 * (logs, then settings, then activities), the temp folder the package is built in, and its move to
 * the documents folder the save dialog proposes. They also check the manifest's layout and hashes.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Program.Tests.BoardmakerEditor;

/// <summary>
/// The support package as the page makes it: DiagnosticsService on what EditorModule registers (the save-dialog
/// exporter, the content-update diagnostics), SupportPackageBuilder collecting from the editor's own folders.
/// </summary>
public class SupportPackageTests
{
    [Fact]
    public async Task PageBuildsAPackageOfLogsSettingsAndActivityListsAndSavesItWhereTheDialogSays()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");
        // The sharedDataPath and storageFolderPath values decide where the files must go to be
        // collected.
        var paths = await page.Call(await page.Create("Boardmaker.AppHostServices", "Boardmaker.AppHostServices.Files.FilePathConfig"), "GetFilePathConfig");
        string files = await page.Create("PelteMex.Rubicon", "PelteMex.Rubicon.Files.FileService");
        // The page's log, a user's editor settings and a cached activity list, as the page keeps them.
        await page.Call(await page.Create("PelteMex.Rubicon.Mobile", "PelteMex.Rubicon.Mobile.Services.LogService"), "LogWarning", "board.ts", "page warning");
        // A file under sharedDataPath/offline-data/user/u1/editorSettings is packed as
        // settings/editorSettings/user/u1/settings.json.
        string settings = Path.Combine(paths.GetProperty("sharedDataPath").GetString()!, "offline-data", "user", "u1", "editorSettings");
        string activities = Path.Combine(paths.GetProperty("storageFolderPath").GetString()!, "u1");
        await page.Call(files, "CreateDirectory", settings);
        await page.Call(files, "WriteText", Path.Combine(settings, "settings.json"), """{"zoom":2}""");
        await page.Call(files, "CreateDirectory", activities);
        await page.Call(files, "WriteText", Path.Combine(activities, "activities.json"), "[]");

        string diagnostics = await page.Create("Boardmaker.AppHostServices", "Boardmaker.AppHostServices.Diagnostics.DiagnosticsService");
        var package = await page.Call(diagnostics, "CreateSupportPackage");
        string[] entries = [.. package.GetProperty("includedFiles").EnumerateArray().Select(f => f.GetProperty("name").GetString()!)];
        // The current logs come first (what the start logged, and the page's js.log), then settings and activity lists.
        Assert.Contains("logs/js.log", entries);
        // SkipWhile drops the leading logs/ entries, whose count depends on what the start logged,
        // so only the entries after them must match exactly.
        Assert.Equal(["settings/editorSettings/user/u1/settings.json", "activities/u1/activities.json"], entries.SkipWhile(e => e.StartsWith("logs/")));
        string built = package.GetProperty("packagePath").GetString()!;
        // The package is built in the TMPDIR folder that Editor set up.
        Assert.Equal(Path.Combine(editor.DataRoot, "tmp"), Path.GetDirectoryName(built));

        string saved = (await page.Call(diagnostics, "SaveSupportPackage", built)).GetString()!;
        // The save keeps the built file's name and places it in the documents folder taken from
        // XDG_DOCUMENTS_DIR.
        Assert.Equal(Path.Combine(editor.DataRoot, "Home", "Documents", Path.GetFileName(built)), saved);
        // Saving moves the package, so no copy is left in tmp.
        Assert.False(File.Exists(built));
        using var zip = ZipFile.OpenRead(saved);
        // The zip holds the included entries in the same order, with manifest.json last.
        Assert.Equal([.. entries, "manifest.json"], zip.Entries.Select(e => e.FullName));
        Assert.Contains("board.ts|page warning", new StreamReader(zip.GetEntry("logs/js.log")!.Open()).ReadToEnd());
        Assert.Equal("""{"zoom":2}""", new StreamReader(zip.GetEntry("settings/editorSettings/user/u1/settings.json")!.Open()).ReadToEnd());
        // manifest.json comes from the source-generated SupportPackageJsonContext: camelCase names, indented.
        string manifestText = new StreamReader(zip.GetEntry("manifest.json")!.Open()).ReadToEnd();
        // Two-space indentation and \n line ends, with schemaVersion as the first property.
        Assert.StartsWith("{\n  \"schemaVersion\": 2,", manifestText);
        var manifest = JsonDocument.Parse(manifestText).RootElement;
        Assert.Equal("Boardmaker.Editor", manifest.GetProperty("product").GetProperty("productName").GetString());
        var settingsEntry = manifest.GetProperty("files").EnumerateArray().Single(f => f.GetProperty("name").GetString() == "settings/editorSettings/user/u1/settings.json");
        // The manifest hash is the SHA-256 of the file's bytes as lowercase hex, here of the UTF-8
        // text written above.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("""{"zoom":2}"""))), settingsEntry.GetProperty("sha256").GetString());
        // An empty skippedFiles means every collected file was packed.
        Assert.Equal(0, manifest.GetProperty("skippedFiles").GetArrayLength());
        Assert.Equal(0, await editor.Exit());
    }
}
