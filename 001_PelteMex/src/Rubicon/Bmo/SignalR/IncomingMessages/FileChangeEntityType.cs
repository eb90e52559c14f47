using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

/// <summary>
/// The type of entity a file change notification refers to.
/// The server sends this as a string.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FileChangeEntityType
{
	//Since this string comes from the server, we need to make sure the serializer is case insensitive.

	Folder,

	/// <summary>
	/// Values are matched by name from the server string, so renaming a member breaks
	/// deserialization.
	/// </summary>
	Activity,

	ActivitySet
}
