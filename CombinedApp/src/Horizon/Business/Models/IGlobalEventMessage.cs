/*
 * Contract for event messages: five string fields, with MessageType holding the code each message
 * class sets.
 */
namespace Horizon.Business.Models
{
    public interface IGlobalEventMessage
    {
        string MessageType { get; set; }
        string MessageAction { get; set; }
        string Summary { get; set; }
        string Message { get; set; }
        string Content { get; set; }
    }
}
