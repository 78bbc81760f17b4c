namespace CombinedApp.Interfaces;

/// <summary>
/// hexCol is a hex colour string.
/// </summary>
public interface IStatusBarManager
{
    void SetStatusBarColor( string hexCol );
}
