/*
 * Starts the editor as a child dotnet process and drives it over standard input and output, as the
 * other tests in this namespace also do through the nested Editor. Each Editor gets its own temp
 * data folder, passed in environment variables. Post writes one message line, ReadUntil consumes
 * output lines until one contains a fragment, and Exit closes input and returns the exit code. The
 * test traces the page's round trip: a constructor call answers with a proxy key, a method call on
 * that key answers, and a call without a key gets a ValidationException.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Program.Tests.BoardmakerEditor;

/// <summary>
/// Starts the editor as README says and talks to it as its page would: one JsMessage JSON a line in,
/// one script a line out.
/// </summary>
public class StartTests
{
    [Fact]
    public async Task PageBuildsAServiceCallsItAndGetsAnErrorForAMalformedMessage()
    {
        using var editor = new Editor();
        await editor.ReadUntil("window.symbolEditorUrl");

        editor.Post("""{"type":"InvokeConstructor","assemblyName":"PelteMex.Rubicon","typeName":"PelteMex.Rubicon.Activities.ActivityManager","callbackId":"1","parameters":[]}""");
        string created = await editor.ReadUntil("setSuccess(\"1\"");
        // The key is the value of the first JSON property whose name starts with
        // ProxyInstanceKey:, e.g. "ProxyInstanceKey:X":"k1" gives k1; with no match it is an empty
        // string.
        string key = Regex.Match(created, "\"ProxyInstanceKey:[^\"]+\":\"([^\"]+)\"").Groups[1].Value;
        editor.Post($$"""{"type":"InvokeMethod","proxyKey":"{{key}}","methodName":"HasNextPage","callbackId":"2","parameters":[]}""");
        Assert.Equal("rubicon.RubiconService.setSuccess(\"2\", false);", await editor.ReadUntil("(\"2\""));

        // A method call without the proxy of the object it calls.
        editor.Post("""{"type":"InvokeMethod","methodName":"HasNextPage","callbackId":"3","parameters":[]}""");
        Assert.StartsWith("rubicon.RubiconService.setError(\"3\", {\"name\":\"ValidationException\"", await editor.ReadUntil("(\"3\""));

        Assert.Equal(0, await editor.Exit());
    }

    /// <summary>
    /// Owns the child process and its data folder, so each test creates it in a using; Dispose
    /// kills a still-running process and deletes the folder.
    /// </summary>
    internal sealed class Editor : IDisposable
    {
        private readonly string _dataRoot = Directory.CreateTempSubdirectory("bm-editor-").FullName;
        private readonly Process _process;

        public string DataRoot => _dataRoot;

        /// <summary>Every line the editor printed so far.</summary>
        public List<string> Lines { get; } = [];

        /// <summary>
        /// testFile is filled in by CallerFilePath; its folder, three levels up, is the checkout
        /// root, where the project path below is relative.
        /// </summary>
        public Editor([CallerFilePath] string testFile = "")
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile)!, "..", "..", ".."));
            // DOTNET_HOST_PATH is used when set, otherwise dotnet is looked up on PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = root,
            };
            // With --no-build the project must already be built before the tests run.
            foreach (string arg in new[] { "run", "--no-build", "--project", "010_BoardmakerEditor/Boardmaker.Editor.csproj" })
                start.ArgumentList.Add(arg);
            start.Environment["BM_EDITOR_DATA_ROOT"] = _dataRoot;
            // The user's documents folder (where save dialogs propose files) and temp folder lie in it too.
            start.Environment["XDG_DOCUMENTS_DIR"] = Path.Combine(_dataRoot, "Home", "Documents");
            // The tmp folder is created before start, while the documents folder is only named.
            start.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(_dataRoot, "tmp")).FullName;
            // The open dialog picks the board that the save dialog proposes.
            start.Environment["BM_EDITOR_PICKED_FILES"] = Path.Combine(_dataRoot, "Home", "Documents", "My board.bm3");
            _process = Process.Start(start)!;
        }

        public void Post(string message)
        {
            _process.StandardInput.WriteLine(message);
            // Flushing hands each message to the editor at once instead of when the writer's
            // buffer fills.
            _process.StandardInput.Flush();
        }

        /// <summary>
        /// Every line read is kept in Lines, but is consumed from the stream, so a later ReadUntil
        /// only sees newer output. After two minutes the token cancels the read; if output ends
        /// first, EndOfStreamException names the missing fragment.
        /// </summary>
        public async Task<string> ReadUntil(string part)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            while (await _process.StandardOutput.ReadLineAsync(timeout.Token) is { } line)
            {
                Lines.Add(line);
                if (line.Contains(part))
                    return line;
            }
            throw new EndOfStreamException($"The editor ended before it printed '{part}'.");
        }

        public async Task<int> Exit()
        {
            // Closing input signals that no more messages come; the wait then gives up after one
            // minute.
            _process.StandardInput.Close();
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
            await _process.WaitForExitAsync(timeout.Token);
            return _process.ExitCode;
        }

        public void Dispose()
        {
            // The whole tree is killed so that a process dotnet run started goes as well.
            if (!_process.HasExited)
                _process.Kill(entireProcessTree: true);
            _process.Dispose();
            Directory.Delete(_dataRoot, recursive: true);
        }
    }
}
