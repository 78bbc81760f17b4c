namespace CombinedApp.Interfaces;

/// <summary>
/// Shows a short platform message.
/// </summary>
public interface IToast
{
    void SendToast( string message );
}
