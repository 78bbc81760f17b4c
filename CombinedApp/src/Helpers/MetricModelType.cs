/*
 * Numbers the two app kinds that metrics can be tagged with, starting at 1.
 */
namespace CombinedApp.Helpers;

public enum MetricModelType
{
    RxGuidelines = 1,
    MicroGuide = 2
}
