/*
 * Checks that NLogFileLogging.Configure splits output by logger into three files under the logs
 * folder. Ordinary loggers go to dotnet.log at warning and above. The named page logger goes only
 * to js.log, and Trace output goes only to diagnostics.log under DiagnosticsLogger.
 */
using System.Diagnostics;
using Boardmaker.AppHostBase.Logging;
using NLog;

namespace Program.Tests.AppHostBase;

public class NLogFileLoggingTests
{
    [Fact]
    public void ConfigureWritesEachLoggerToItsOwnFile()
    {
        string logsPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "logs");

        NLogFileLogging.Configure(logsPath, "JsLogger");
        LogManager.GetLogger("Editor").Warn("editor warning");
        LogManager.GetLogger("Editor").Info("editor info");
        LogManager.GetLogger("JsLogger").Error("page error");
        Trace.TraceWarning("trace warning");
        // Shutdown flushes and closes the file targets, so the files are complete before they are
        // read.
        LogManager.Shutdown();

        string dotnet = File.ReadAllText(Path.Combine(logsPath, "dotnet.log"));
        string js = File.ReadAllText(Path.Combine(logsPath, "js.log"));
        string diagnostics = File.ReadAllText(Path.Combine(logsPath, "diagnostics.log"));
        Assert.Contains("|WARN |", dotnet);
        Assert.Contains("|Editor|editor warning|", dotnet);
        Assert.DoesNotContain("editor info", dotnet);
        Assert.DoesNotContain("page error", dotnet);
        Assert.DoesNotContain("trace warning", dotnet);
        Assert.Contains("|JsLogger|page error|", js);
        Assert.Contains("|DiagnosticsLogger|trace warning|", diagnostics);
    }
}
