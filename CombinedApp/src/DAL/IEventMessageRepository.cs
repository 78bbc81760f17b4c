/*
 * Inherits IGenericRepository over EventMessage unchanged; EventMessageRepository implements it
 * with base behaviour.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IEventMessageRepository : IGenericRepository<EventMessage>
{
}
