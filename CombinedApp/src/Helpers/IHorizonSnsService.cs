/*
 * Subscribes the device to a core topic, and subscribes or unsubscribes it from a topic chosen by
 * MO short code.
 */
using Horizon.Business.Models;

namespace CombinedApp.Helpers;

public interface IHorizonSnsService
{
    Task SubscribeToCoreTopic();
    Task SubscribeToMoTopic( string moShortCode );
    Task UnsubscribeFromMoTopic( string moShortCode );
}
