using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

/// <summary>
/// The kind of change a file change notification refers to.
/// The server sends this as a string. Not all potential kinds are represented here because we will not receive every kind.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FileChangeKind
{
	//Since this string comes from the server, we need to make sure the serializer is case insensitive.

	Created,

	/// <summary>
	/// The member names must match the server strings; renaming one breaks deserialization.
	/// </summary>
	Renamed,

	Moved,

	Deleted,

	Updated
}
