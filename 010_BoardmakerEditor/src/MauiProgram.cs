using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Boardmaker.AppHostBase.ExceptionHandling;
using Boardmaker.AppHostBase.Logging;
using Boardmaker.AppHostServices.Platforms.Windows.EyeTracking;
using Boardmaker.AppHostServices.Telemetry;
using Boardmaker.Editor.Services.Files;
using Boardmaker.Editor.Services.IPC;
using Boardmaker.Editor.Services.IoC;
using CommunityToolkit.Maui;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Mobile.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using NLog.Extensions.Logging;
using WinRT.Interop;

namespace Boardmaker.Editor;
public static class MauiProgram
{
	internal const string WebViewAutomationEnvVarName = "BM_EDITOR_WEBVIEW_AUTOMATION";

	internal static bool EnableWebViewAutomation => false;

	internal static bool TryGetWebViewAutomationPort(out int port)
	{
		if (int.TryParse(Environment.GetEnvironmentVariable(WebViewAutomationEnvVarName), out port))
		{
			return true;
		}

		Console.Error.WriteLine($"{WebViewAutomationEnvVarName} environment variable is set but is not a valid integer port number.");
		return false;
	}

	/// <summary>
	/// Gets the Autofac application lifetime scope used to resolve dependencies for the application.
	/// </summary>
	internal static Autofac.ILifetimeScope? ApplicationScope { get; private set; }

	internal static AppMngr? AppMngr { get; set; }

	/// <summary>
	/// Platform-specific early initialization that must run synchronously before the MAUI host
	/// builder is created. Must not depend on the DI container.
	/// </summary>
	private static void ConfigurePlatformEarlyInit()
	{
		// Register the Windows eye-gaze implementation before the DI container is built
		// and before any worker thread is spawned.
		WindowsEyeGazeRegistration.Register();

		// Isolate the editor's WebView2 user-data folder from the Boardmaker 7 runtime and
		// per-user overrides so the two apps don't share (or accidentally delete) the same
		// profile. When running in automation mode, redirect to a separate folder so the
		// editor doesn't conflict with a live editor instance already using WebView2/.
		var webViewDataFolder = EnableWebViewAutomation ? "WebView2AutomationProfile" : "WebView2";
		var editorWebViewDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Boardmaker 7 Editor",
			webViewDataFolder);
		Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", editorWebViewDataFolder);

		// Enable CDP (Chrome DevTools Protocol) when the automation env var is set.
		// This allows external tools (browser-use, Playwright) to connect to WebView2
		// content via Page.createIsolatedWorld + DOM automation.
		if (EnableWebViewAutomation && TryGetWebViewAutomationPort(out var cdpPort))
		{
			Environment.SetEnvironmentVariable(
				"WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS",
				$"--remote-debugging-port={cdpPort} --remote-allow-origins=*");
		}
	}

	public static MauiApp CreateMauiApp()
	{
		ConfigurePlatformEarlyInit();

		NLogFileLogging.Configure(
			PathConfigFactory.LogsPath,
			typeof(LogService).FullName!);

		// Editor-owned top-level UI Framework exception hooks. Editor is a separate process with no composition root
		// in the critical path, so register handlers here to capture unobserved platform exceptions.
		UnhandledExceptionLogger.Initialize(PathConfigFactory.LogsPath);
		UnhandledExceptionHandlers.Register();

		MauiAppBuilder builder = MauiApp.CreateBuilder();

		builder.UseMauiApp<App>().UseMauiCommunityToolkit().ConfigureFonts(fonts =>
		{
			fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
			fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
		});

		builder.ConfigureContainer(new Autofac.Extensions.DependencyInjection.AutofacServiceProviderFactory(), autofacBuilder =>
		{
			autofacBuilder.RegisterAssemblyModules(
					typeof(PelteMex.Rubicon.InteropServicesSetup).Assembly,
					typeof(InteropDotnetModule).Assembly,
					typeof(EditorModule).Assembly
					);

			// This runs after the container is built, only one time. Saves the root scope.
			autofacBuilder.RegisterBuildCallback(scope => { ApplicationScope = scope.Resolve<Autofac.ILifetimeScope>(); });
		});

		builder.Logging.ClearProviders();
		builder.Logging.SetMinimumLevel(LogLevel.Trace);
		builder.Logging.AddNLog();
		builder.Logging.AddApplicationInsights();

		builder.ConfigureLifecycleEvents(events =>
		{
			ConfigurePlatformLifecycleEvents(events);
		});

		return builder.Build();
	}

	public static void ConfigurePlatformLifecycleEvents(Microsoft.Maui.LifecycleEvents.ILifecycleBuilder events)
	{
#if WINDOWS
		// Keep the main window at a fixed size without a border or title bar.
		events.AddWindows(windowsLifecycleBuilder =>
		{
			windowsLifecycleBuilder.OnWindowCreated(window =>
			{
				window.ExtendsContentIntoTitleBar = false;
				var appWindow = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(window)));
				if (appWindow.Presenter is OverlappedPresenter presenter)
				{
					presenter.IsMaximizable = false;
					presenter.IsResizable = false;
					presenter.IsMinimizable = false;
					presenter.SetBorderAndTitleBar(false, false);
				}
			});
			windowsLifecycleBuilder.OnClosed(async (window, args) =>
			{
				await OnTermination();
			});
		});
#endif
	}

	public static async Task OnTermination()
	{
		await Task.Run(async () =>
		{
			try
			{
				SafeFallbackLogger.TryLogDebug("[Shutdown] MauiProgram.OnTermination - disposing AppMngr and ApplicationScope.");

				// Explicitly disconnect RubiconIPC so ConnectAsync's task resolves before container disposal.
				Services.IPC.PipeClient.DisconnectCurrent();

				// Brief delay to let the pending ConnectAsync task complete its cleanup.
				await Task.Delay(150).ConfigureAwait(false);

				AppMngr?.Dispose();
				await ApplicationScope!.DisposeAsync().ConfigureAwait(false);
			}
			catch (ObjectDisposedException ex)
			{
				SafeFallbackLogger.TryLogError(ex, "ApplicationScope.DisposeAsync ObjectDisposedException.");
			}
			catch (Exception ex)
			{
				SafeFallbackLogger.TryLogError(ex, "ApplicationScope.DisposeAsync Exception.");
			}
		});
	}
}
