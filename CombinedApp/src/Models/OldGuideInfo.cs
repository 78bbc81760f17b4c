/*
 * Holds two string codes, TrustShortCode and GuideCode; no behaviour.
 */
namespace CombinedApp.Models
{
    public class OldGuideInfo
    {
        public string TrustShortCode { get; set; }
        public string GuideCode { get; set; }
    }
}
