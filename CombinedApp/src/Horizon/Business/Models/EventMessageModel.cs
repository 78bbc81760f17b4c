/*
 * Plain data holder for one event: an integer id plus service name, time and content, all kept as
 * strings.
 */
namespace Horizon.Business.Models
{
    public class EventMessageModel
    {
        public int EventId { get; set; }
        public string ServiceName { get; set; }
        public string EventTime { get; set; }
        public string EventContent { get; set; }
    }
}
