/*
 * Pairs a guide id with a package id; no behaviour.
 */
namespace CombinedApp.Models
{
    public class GuideUpdateEventModel
    {
        public int GuideId { get; set; }

        public int PackageId { get; set; }
    }
}
