using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Program.Tests.BoardmakerEditor;

/// <summary>
/// The page's file jobs in the started editor: the services it builds by name (FilePathConfig, FileService,
/// FileWatchService, FileDialogService) on what EditorModule registers.
/// </summary>
public class FilesTests
{
    [Fact]
    public async Task PageWritesReadsCopiesAndDeletesFilesInTheFoldersItIsGiven()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");

        var paths = await page.Call(await page.Create("Boardmaker.AppHostServices", "Boardmaker.AppHostServices.Files.FilePathConfig"), "GetFilePathConfig");
        string fonts = paths.GetProperty("fontsPath").GetString()!, program = fonts[..fonts.IndexOf("Resources/fonts")];
        Assert.True(File.Exists(Path.Combine(program, "Boardmaker.Editor.dll")));
        // What the editor keeps lies in its data folder, what it ships beside the program; scratch files in the temp folder.
        Assert.Equal(Path.Combine(editor.DataRoot, "tmp") + "/", paths.GetProperty("tempDataPath").GetString());
        Assert.All(paths.EnumerateObject().Where(p => p.Name != "tempDataPath"), p =>
            Assert.True(p.Value.GetString()!.StartsWith(editor.DataRoot + "/") || p.Value.GetString()!.StartsWith(program), $"{p.Name}: {p.Value}"));

        string files = await page.Create("PelteMex.Rubicon", "PelteMex.Rubicon.Files.FileService");
        string watch = await page.Create("Boardmaker.Editor", "Boardmaker.Editor.Services.Files.FileWatchService");
        string watched = (await page.Answer(new { type = "InvokeAddEvent", proxyKey = watch, eventName = "FileSystemEvent" })).GetString()!;
        string folder = paths.GetProperty("userTextFilesPath").GetString()!, file = Path.Combine(folder, "note.txt"), copy = Path.Combine(folder, "copy.txt");
        await page.Call(files, "CreateDirectory", folder);
        await page.Call(files, "WriteText", file, "héllo board, a longer first draft");
        await page.Call(files, "WriteText", file, "héllo board");
        Assert.Equal("héllo board", (await page.Call(files, "ReadText", file)).GetString());
        byte[] text = Encoding.UTF8.GetBytes("héllo board");
        Assert.Equal(text, File.ReadAllBytes(file));
        // A write that cannot be made reaches the page as an error, not as saved.
        Assert.False((await page.Send(new { type = "InvokeMethod", proxyKey = files, methodName = "WriteText", parameters = new object[] { Path.Combine(folder, "missing", "note.txt"), "lost" } })).Success);
        Assert.Equal(Convert.ToHexString(MD5.HashData(text)), (await page.Call(files, "GetMd5Hash", file)).GetString());
        Assert.Equal(Convert.ToBase64String(text), (await page.Call(files, "GetBase64", file)).GetString());
        await page.Call(files, "CopyFile", file, copy);
        Assert.Equal([copy, file], (await page.Call(files, "GetFiles", folder)).EnumerateArray().Select(f => f.GetString()).Order());
        await page.Call(files, "DeleteFile", copy);
        Assert.Equal([file], (await page.Call(files, "GetFiles", folder)).EnumerateArray().Select(f => f.GetString()));

        // The provider that EditorModule registers on this host (Platforms/Windows FileWatchProvider) raises no
        // events, so none reached the page; Dispose ends the page's subscription.
        await page.Call(watch, "Dispose");
        Assert.DoesNotContain(editor.Lines, line => line.Contains($"invokeJsCallback(\"{watched}\""));
        Assert.Equal(0, await editor.Exit());
    }

    [Fact]
    public async Task SaveDialogProposesTheActivitysNameInTheDocumentsFolderAndTheOpenDialogPicksIt()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");
        string dialogs = await page.Create("Boardmaker.AppHostServices", "Boardmaker.AppHostServices.Files.FileDialogService");
        var filters = new[] { new { Name = "Activity", Extensions = new[] { "bm3" } } };
        async Task<string> Save(string original) =>
            (await page.Call(dialogs, "ShowFileSaveDialog", new { Title = "Save", Filters = filters, OriginalFile = original, DialogType = 1 })).GetString()!;

        // The toolkit's save dialog opens without a starting folder here, in the user's documents; the file it
        // made is gone again, for the page to write.
        string documents = Path.Combine(editor.DataRoot, "Home", "Documents"), saved = Path.Combine(documents, "My board.bm3");
        Assert.Equal(saved, await Save(Path.Combine(editor.DataRoot, "Documents", "Activities", "My board.bm3")));
        Assert.False(File.Exists(saved));
        await page.Call(await page.Create("PelteMex.Rubicon", "PelteMex.Rubicon.Files.FileService"), "WriteFile", saved, new byte[] { 1, 2, 3 });
        Assert.Equal([1, 2, 3], File.ReadAllBytes(saved));
        // An activity not yet saved (in the temp folder) proposes only its extension.
        Assert.Equal(Path.Combine(documents, ".bm3"), await Save(Path.Combine(editor.DataRoot, "tmp", "unsaved", "a.bm3")));

        // The open dialog gives the page the board picked in it.
        Assert.Equal([saved], (await page.Call(dialogs, "ShowFileOpenDialog", new { Title = "Open", Filters = filters })).EnumerateArray().Select(f => f.GetString()));
        Assert.Equal(0, await editor.Exit());
    }
}

/// <summary>
/// The page's side of the bridge in a started editor: each JsMessage with the next callback id, and the answer
/// (setSuccess or setError) the editor prints for it.
/// </summary>
internal sealed class Page(StartTests.Editor editor)
{
    private int _callbackId;

    public async Task<string> Create(string assembly, string type) =>
        (await Answer(new { type = "InvokeConstructor", assemblyName = assembly, typeName = type, parameters = Array.Empty<object>() }))
            .GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!;

    public Task<JsonElement> Call(string proxyKey, string method, params object[] parameters) =>
        Answer(new { type = "InvokeMethod", proxyKey, methodName = method, parameters });

    /// <summary>The value of setSuccess; setError fails the test with the error.</summary>
    public async Task<JsonElement> Answer(object message)
    {
        var (success, value) = await Send(message);
        Assert.True(success, value.ToString());
        return value;
    }

    public async Task<(bool Success, JsonElement Value)> Send(object message)
    {
        string id = (++_callbackId).ToString();
        var json = JsonSerializer.SerializeToNode(message)!.AsObject();
        json["callbackId"] = id;
        editor.Post(json.ToJsonString());
        string answer = await editor.ReadUntil($"(\"{id}\", ");
        Assert.EndsWith(");", answer);
        return (answer.StartsWith("rubicon.RubiconService.setSuccess("), JsonDocument.Parse(answer[(answer.IndexOf(", ") + 2)..^2]).RootElement.Clone());
    }
}
