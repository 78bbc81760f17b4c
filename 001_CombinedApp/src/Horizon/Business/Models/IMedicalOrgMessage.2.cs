namespace Horizon.Business.Models;

/// <summary>
/// Event message scoped to one organisation.
/// </summary>
public interface IMedicalOrgMessage : IGlobalEventMessage
{
    /// <summary>
    /// The short code identifies the target organisation.
    /// </summary>
    string ShortCode { get; }
}
