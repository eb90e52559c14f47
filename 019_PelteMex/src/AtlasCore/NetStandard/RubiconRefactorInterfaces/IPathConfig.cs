/*
 * Full set of application path settings. It adds shared, data, prediction, voice, symbol library
 * and temp locations to the user paths it inherits.
 */
using System.Collections.Generic;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public interface IPathConfig : IUserPathConfig
{
	/// <summary>
	/// Exposed only as an IEnumerable, so callers can enumerate it but cannot add to it through
	/// this interface.
	/// </summary>
	IEnumerable<string> DirectoriesToCreate { get; }

	string ApplicationDataPath { get; }
	string FontsPath { get; }
	string LanguagesDataPath { get; }
	string LicensePath { get; }

	string LogsPath { get; }
	string StorageFolderPath { get; }

	string PredictionStaticDataPath { get; }
	string PredictionWorkingDataPath { get; }

	string SharedDataPath { get; }
	string SharedDocsPath { get; }
	string SharedGadgetsPath { get; }
	string SharedSoundsPath { get; }
	string SharedTemplatesPath { get; }
	string SharedVideosPath { get; }

	string BoardmakerSharedDataPath { get; }

	string MachineSharedConfigPath { get; }

	string SymbolLibraryDownloadFolderPath { get; }
	string SymbolLibraryFolderPath { get; }

    string TempDataPath { get; }

	string VoxDataPath { get; }
	string VoxEnginePath { get; }
}
