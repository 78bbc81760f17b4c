namespace Horizon.Business.Models;

/// <summary>
/// Common shape of event messages.
/// </summary>
public interface IGlobalEventMessage
{
	/// <summary>
	/// Read-only, so the message type is fixed by the implementing class.
	/// </summary>
	string MessageType { get; }

	string MessageAction { get; set; }

	string Summary { get; set; }

	string Message { get; set; }
}
