/*
 * Opens named language files as read or write streams, or checks that they exist.
 */
using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public interface ILanguageFileProvider
	{
		Stream OpenRead(string name);
		Stream OpenWrite(string name);
		bool Exists(string name);

	}
}
