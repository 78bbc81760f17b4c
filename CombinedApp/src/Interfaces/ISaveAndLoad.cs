/*
 * Loads HTML text from a file given by name.
 */
namespace CombinedApp.Interfaces;

public interface ISaveAndLoad
{
    string LoadHtml( string filename );
}
