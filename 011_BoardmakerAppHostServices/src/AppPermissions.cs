/*
 * Checks camera or microphone permission through MAUI's Permissions API, prompts when access is
 * not yet granted, and reports whether access ended up granted. CheckAndRequest does this work on
 * the main thread and hands the outcome back through a TaskCompletionSource. Errors become false,
 * except on an unpackaged Windows build, where a missing package manifest counts as granted.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Boardmaker.AppHostServices
{
    public class AppPermissions
    {
        /// <summary>
        /// Built anew on each read. It is null before the app exists or when no ILoggerFactory is
        /// registered, which is why every use is null-conditional.
        /// </summary>
        private static ILogger? Logger
        {
            get
            {
                var app = IPlatformApplication.Current;
                if (app is null)
                    return null;

                var factory = app.Services.GetService<ILoggerFactory>();
                if (factory is null)
                    return null;

                return factory.CreateLogger<AppPermissions>();
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive: any name other than "Camera" or "Microphone",
        /// such as "camera", returns false without prompting.
        /// </summary>
        async public Task<bool> CheckPermission(string permissionTypeString)
        {
            if (permissionTypeString == "Camera")
                return await CheckAndRequest<Camera>();
            else if (permissionTypeString == "Microphone")
                return await CheckAndRequest<Microphone>();
            else
            {
                return false;
            }
        }

        private Task<bool> CheckAndRequest<TPermission>() where TPermission : BasePermission, new()
        {
            TaskCompletionSource<bool> taskCompletion = new TaskCompletionSource<bool>();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    PermissionStatus status = await Permissions.CheckStatusAsync<TPermission>();

                    // The result is true only if the status is Granted after the optional prompt.
                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<TPermission>();
                    }

                    taskCompletion.SetResult(status == PermissionStatus.Granted);
                }
                catch (FileNotFoundException ex) when (OperatingSystem.IsWindows() && IsMissingAppxManifest(ex))
                {
                    if (Logger?.IsEnabled(LogLevel.Debug) ?? false)
                    {
                        Logger?.LogDebug("{Permission}: no package manifest (unpackaged Windows build); proceeding.",
                            typeof(TPermission).Name);
                    }
                    // An unpackaged Windows app has no AppxManifest.xml, so this lookup failure is
                    // treated as access granted.
                    taskCompletion.SetResult(true);
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "Permission check/request for {Permission} failed.", typeof(TPermission).Name);
                    taskCompletion.SetResult(false);
                }
            });


            return taskCompletion.Task;
        }

        /// <summary>
        /// The suffix test ignores case. A null FileName gives false, which sends the exception to
        /// the general handler and so to a false result.
        /// </summary>
        private static bool IsMissingAppxManifest(FileNotFoundException ex)
        {
            return ex.FileName?.EndsWith("AppxManifest.xml", StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}
