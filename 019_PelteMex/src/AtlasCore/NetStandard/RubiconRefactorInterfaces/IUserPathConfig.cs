/*
 * Per-user folder paths for data, projects, gadgets, recordings, templates and text files.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public interface IUserPathConfig
{
	string UserDataPath { get; }

	string UserProjectsPath { get; }

	string UserGadgetsPath { get; }

	string UserRecordingsPath { get; }

	string UserTemplatesPath { get; }
	
	string UserTextFilesPath { get; }
}
