namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>The seven file processes FileSync will own (§4).</summary>
public enum FileIntentKind
{
	/// <summary>§4.1 QUEUED_NEW_FOLDER.</summary>
	CreateFolder,

	/// <summary>§4.2 UPDATE_FOLDER with name (and possibly parent) changes.</summary>
	RenameFolder,

	/// <summary>§4.3 DELETE_FOLDER.</summary>
	DeleteFolder,

	/// <summary>§4.4 UPDATE_FILE parentFolderId with forceMove=false.</summary>
	MoveActivity,

	/// <summary>§4.5 UPDATE_FILE/MOVE_FILE rename (name only, or with a new parent).</summary>
	RenameActivity,

	/// <summary>§4.6 delete one activity (all robot ids).</summary>
	DeleteActivity,

	/// <summary>§4.7 destination folder already exists -> move children then delete source.</summary>
	MergeFolders
}
