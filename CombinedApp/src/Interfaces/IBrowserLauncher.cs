/*
 * Opens the given URL in a browser outside the app.
 */
namespace CombinedApp.Interfaces;

public interface IBrowserLauncher
{
    void LaunchBrowser( string url );
}
