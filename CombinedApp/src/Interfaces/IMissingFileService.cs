/*
 * Scans content text and returns a list of image references found to be missing.
 */
namespace CombinedApp.Interfaces;

public interface IMissingFileService
{
	Task<List<string>> CheckImagesAsync(string content);
}
