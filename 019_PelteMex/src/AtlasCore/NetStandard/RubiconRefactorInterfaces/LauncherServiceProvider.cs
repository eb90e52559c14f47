/*
 * Holds the global launcher service. Reading Instance before SetInstance throws
 * InvalidOperationException, and each call replaces the earlier value.
 */
using System;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public static class LauncherServiceProvider
{
	private static ILauncherService? _instance;

	public static ILauncherService Instance
	{
		get => _instance ?? throw new InvalidOperationException("ILauncherService instance has not been set.");
		private set => _instance = value;
	}

	public static void SetInstance(ILauncherService launcherService)
	{
		Instance = launcherService;
	}
}
