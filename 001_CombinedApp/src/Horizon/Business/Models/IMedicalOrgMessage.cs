namespace Horizon.Business.Models
{
    /// <summary>
    /// Marks messages scoped to one organisation, identified by ShortCode.
    /// </summary>
    public interface IMedicalOrgMessage
    {
        string ShortCode { get; set; }
    }
}
