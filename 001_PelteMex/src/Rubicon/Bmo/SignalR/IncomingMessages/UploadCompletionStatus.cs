using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

/// <summary>
/// The final outcome the server reports for an uploading file.
/// The server sends this as a string.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum UploadCompletionStatus
{
	//Since this string comes from the server, we need to make sure the serializer is case insensitive.

	Done,
	
	/// <summary>
	/// A Failed upload is final for that file id.
	/// </summary>
	Failed
}
