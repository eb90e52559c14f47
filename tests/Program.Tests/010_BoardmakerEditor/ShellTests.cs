using System.Text.Json;

namespace Program.Tests.BoardmakerEditor;

/// <summary>
/// The shell services the page builds by name in the started editor (app menu, pointer, fonts, alerts,
/// launcher, browser, folder launcher, message box) and its window messages. The host has no screen: what it would show is in the
/// data folder's screen.log (stubs/host Screen).
/// </summary>
public class ShellTests
{
    private const string AppHost = "Boardmaker.AppHostServices";

    [Fact]
    public async Task MenuPointerFontsAlertAndLaunchersReachTheHost()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");

        // The menu's items make the window's menu; the item chosen there reaches the page's appMenuCommand callback.
        await page.Call(await page.Create("Boardmaker.Editor", "Boardmaker.Editor.Services.AppMenu.AppMenuService"), "SetItems",
            (object)new[] { new { Id = "open", Label = "Open", Enabled = true }, new { Id = "export", Label = "Export", Enabled = false } });
        editor.Post("menu Open");
        Assert.Equal("rubicon.RubiconService.invokeJsCallback(\"appMenuCommand\", \"open\");", await editor.ReadUntil("appMenuCommand"));

        // The page hides and shows the pointer.
        string pointer = await page.Create(AppHost, $"{AppHost}.CursorService");
        await page.Call(pointer, "HideCursor");
        await page.Call(pointer, "ShowCursor");

        // The fonts in this machine's font folders (DejaVu, which .ci/run installs), by family.
        var fonts = (await page.Call(await page.Create(AppHost, $"{AppHost}.FontService"), "LoadSystemFonts")).EnumerateArray()
            .Select(f => (Family: f.GetProperty("familyName").GetString()!, Style: f.GetProperty("styleName").GetString(), File: f.GetProperty("filePath").GetString())).ToList();
        Assert.Contains(("DejaVu Sans", "Regular", "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), fonts);
        Assert.Equal(fonts.Select(f => f.Family).Order(StringComparer.OrdinalIgnoreCase), fonts.Select(f => f.Family));

        // The alert shows on the main page and answers once dismissed.
        Assert.True((await page.Call(await page.Create(AppHost, $"{AppHost}.AlertService"), "ShowAlert", "Saved", "The board was saved.", "OK")).GetBoolean());

        // URLs go to the host's browser; an application is started on this machine.
        string launcher = await page.Create(AppHost, $"{AppHost}.LauncherService"), launched = Path.Combine(editor.DataRoot, "launched");
        await page.Call(launcher, "LaunchUrl", "https://example.org/help");
        await page.Call(await page.Create(AppHost, $"{AppHost}.BrowserService"), "OpenLinkExternal", "https://example.org/news");
        await page.Call(launcher, "LaunchApplication", "touch", launched);
        for (int i = 0; i < 100 && !File.Exists(launched); i++)
            await Task.Delay(50);
        Assert.True(File.Exists(launched));
        Assert.Equal(["menu Boardmaker.Editor: Open, Export (disabled)", "pointer hidden", "pointer shown",
            "alert \"Saved\": The board was saved. [OK]", "browser (SystemPreferred): https://example.org/help",
            "browser (External): https://example.org/news"], File.ReadAllLines(Path.Combine(editor.DataRoot, "screen.log")));
        Assert.Equal(0, await editor.Exit());
    }

    [Fact]
    public async Task FolderOpensInTheFileManagerAndARelativePathIsRejected()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");

        // The editor runs in the checkout's root, where the relative "stubs" names a folder that is not opened.
        string folders = await page.Create(AppHost, $"{AppHost}.Files.FolderLauncherService"), screen = Path.Combine(editor.DataRoot, "screen.log");
        await page.Call(folders, "OpenFolder", "stubs");
        await page.Call(folders, "OpenFolder", editor.DataRoot);
        string[] shown = [];
        for (int i = 0; i < 100 && shown.Length == 0; i++, await Task.Delay(50))
            shown = File.Exists(screen) ? File.ReadAllLines(screen) : [];
        Assert.Equal([$"file manager: {editor.DataRoot}"], shown);
        Assert.Equal(0, await editor.Exit());
    }

    [Fact]
    public async Task MessageBoxWaitsForThePageAndWindowMessagesReachTheWindow()
    {
        using var editor = new StartTests.Editor();
        var page = new Page(editor);
        await editor.ReadUntil("window.symbolEditorUrl");

        // The message box blocks its caller until the page answers through the tracker it was given.
        string tester = await page.Create("PelteMex.Rubicon", "PelteMex.Rubicon.QaTests.MessageBoxTester");
        editor.Post($$"""{"type":"InvokeMethod","proxyKey":"{{tester}}","methodName":"Show","callbackId":"box","parameters":["Replace the symbol?","Symbols"]}""");
        string box = await editor.ReadUntil("invokeJsCallbackAsync(\"messageBox\"");
        Assert.StartsWith("rubicon.RubiconService.invokeJsCallbackAsync(\"messageBox\", {\"text\":\"Replace the symbol?\",\"caption\":\"Symbols\",", box);
        Assert.DoesNotContain(editor.Lines, line => line.Contains("(\"box\", "));
        var tracker = JsonDocument.Parse(box[(box.LastIndexOf(", {") + 2)..^2]).RootElement.GetProperty("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C").GetString()!;
        await page.Call(tracker, "SetResult", "6");
        string shown = editor.Lines.FirstOrDefault(line => line.Contains("(\"box\", ")) ?? await editor.ReadUntil("(\"box\", ");
        Assert.Equal("rubicon.RubiconService.setSuccess(\"box\", null);", shown);

        // Window messages are carried out on the window and answer nothing; between startdrag and stopdrag the
        // window follows the pointer; close ends the program.
        int printed = editor.Lines.Count;
        foreach (string action in new[] { "startdrag", "pointer 30 20", "stopdrag", "minimize", "maximize", "unmaximize" })
            editor.Post(action.StartsWith("pointer") ? action : $$"""{"type":"{{action}}"}""");
        var (_, error) = await page.Send(new { type = "InvokeMethod", methodName = "HasNextPage" });
        Assert.Equal("ValidationException", error.GetProperty("name").GetString());
        Assert.Equal(printed + 1, editor.Lines.Count);
        Assert.Equal(["window at 30, 20", "window Minimized", "window Maximized", "window Restored"], File.ReadAllLines(Path.Combine(editor.DataRoot, "screen.log")));
        editor.Post("""{"type":"close"}""");
        await Assert.ThrowsAsync<EndOfStreamException>(() => editor.ReadUntil("rubicon."));
        Assert.Equal(0, await editor.Exit());
    }
}
