/*
 * Shapes a bookmark exchanged with the server, tied to a guide id and a unique id.
 */
namespace CombinedApp.Interfaces;

public interface IServerBookmark
{
	int GuideId { get; set; }
	string UniqueId { get; set; }
	string Title { get; set; }
}
