using System;

namespace ProjectSys
{
	/*****************************************************************************
	 * Temp embedding link
	 *****************************************************************************/
	/// <summary>
	/// Specify some preferences for creation of temp datalinks.
	/// </summary>
	[Flags]
	public enum EmbeddingLinkCreateOptions
	{
		/// <summary>
		/// None is 0, meaning the temp file is removed as usual.
		/// </summary>
		None            = 0x0,

		// Tell the temp link to not remove the temp file it creates in the media cache
		// manager until that racord is moved or deleted
		TempFile        = 0x1,

		// Reuse the record that already has the requested name instead of embedding again
		KeepExisting    = 0x2,
	}
	/*********************************************************
	* ITempEmbeddingLink
	*********************************************************/
	/// <summary>
	/// ITempDataref to be handed out
	/// </summary>
	public interface ITempEmbeddingLink : IDisposable
	{
		/// <summary>
		/// The link is IDisposable and should be disposed whether or not Commit was called.
		/// DidCommit reports whether it was.
		/// </summary>
		MpsMediaCacheManager MediaCacheManager { get; }
		string TempIdentifier { get; }
		bool DidCommit { get; }
		string Commit();  // assume called after writing to xomStream

		/// <summary>
		/// Each Commit overload returns the identifier of the committed record.
		/// </summary>
		string Commit(byte[] data);
		string Commit(string fileName, EmbeddingLinkCreateOptions options);
	};
}
