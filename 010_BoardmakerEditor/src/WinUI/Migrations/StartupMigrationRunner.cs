namespace Boardmaker.Editor.WinUI.Migrations;

internal static class StartupMigrationRunner
{
    private static readonly MigrationLog Log = new("runner");

    /// <summary>
    /// Migrations run in this order; one that returns ExitProcess stops the ones after it from
    /// running.
    /// </summary>
    private static readonly IStartupMigration[] Migrations =
    [
        new DpiCompatLayerMigration(),
        new ExplorerNavPaneMigration(),
        new ProtocolHandlerMigration(),
    ];

    /// <summary>
    /// Continue if every migration either made no change that needed a restart
    /// or only attempted relaunches that all failed; ExitProcess otherwise.
    /// </summary>
    internal static MigrationOutcome Run(string[] commandLineArgs)
    {
        foreach (var migration in Migrations)
        {
            try
            {
                if (migration.Run(commandLineArgs) == MigrationOutcome.ExitProcess)
                {
                    Log.Write($"Migration '{migration.Id}' requested process exit; skipping app startup.");
                    return MigrationOutcome.ExitProcess;
                }
            }
            catch (Exception ex)
            {
                // A throwing migration is logged with its full exception and skipped; the rest
                // still run.
                Log.Write($"Migration '{migration.Id}' failed; continuing startup. {ex}");
            }
        }

        return MigrationOutcome.Continue;
    }
}
