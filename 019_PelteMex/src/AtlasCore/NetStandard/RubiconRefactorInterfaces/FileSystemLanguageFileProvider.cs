using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public class FileSystemLanguageFileProvider : ILanguageFileProvider
{
	private readonly string _path;

	public FileSystemLanguageFileProvider(IPathConfig pathConfig)
	{
		// The languages path is read once when the provider is constructed.
		this._path = pathConfig.LanguagesDataPath;
	}
	public Stream OpenRead(string name)
	{
		return File.OpenRead(Path.Combine(this._path, name));
	}

	public Stream OpenWrite(string name)
	{
		// FileMode.Create truncates an existing file, so shorter content leaves no old bytes at
		// the end.
		return new FileStream(Path.Combine(this._path, name), FileMode.Create, FileAccess.Write, FileShare.None);
	}

	public bool Exists(string name)
	{
		// A null or empty name gives false instead of testing the languages folder itself.
		return !string.IsNullOrEmpty(name) && File.Exists(Path.Combine(this._path, name));
	}
}
