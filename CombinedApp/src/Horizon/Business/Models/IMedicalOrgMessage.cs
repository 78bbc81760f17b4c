/*
 * Extends the event message contract with a ShortCode string.
 */
namespace Horizon.Business.Models
{
    public interface IMedicalOrgMessage : IGlobalEventMessage
    {
        string ShortCode { get; set; }
    }
}
