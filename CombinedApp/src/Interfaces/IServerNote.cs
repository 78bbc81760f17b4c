/*
 * Shapes a note exchanged with the server: its content, title and guide id, plus a modified time.
 */
namespace CombinedApp.Interfaces;

public interface IServerNote
{
	string Content { get; set; }
	string UniqueId { get; set; }
	int GuideId { get; set; }
	string Title { get; set; }
	DateTime Modified { get; set; }
}
