namespace Boardmaker.Editor.WinUI.Migrations;

internal interface IStartupMigration
{
    string Id { get; }

    /// <summary>
    /// Runs this migration against the current startup. Returning
    /// <see cref="MigrationOutcome.ExitProcess"/> tells the runner a replacement
    /// process was successfully started and the current one must stop now.
    /// </summary>
    MigrationOutcome Run(string[] commandLineArgs);
}

internal enum MigrationOutcome
{
    Continue,
    /// <summary>
    /// ExitProcess means a replacement process already started; continuing would leave two
    /// instances running.
    /// </summary>
    ExitProcess,
}
