using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Received event messages use the inherited generic data access unchanged.
	/// </summary>
	public class EventMessageRepository : GenericRepository<EventMessage>, IEventMessageRepository
	{
		public EventMessageRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
