/*
 * Handles an incoming event message asynchronously, and has a separate hook for sending a test
 * message.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.Interfaces;

public interface IEventProcessor
{
    Task ProcessEventMessage(EventMessage message);
    void TestMessage();
}
