namespace CombinedApp.Interfaces;

/// <summary>
/// Platform push registration and native notification display.
/// </summary>
public interface IPushNotification
{
	/// <summary>
	/// Register for notifications with platform specific service
	/// </summary>
	/// <returns>
	/// True if registration is successful, otherwise false
	/// </returns>
	Task<bool> RegisterForNotifications();

	/// <summary>
	/// Check if notification token has been registered
	/// </summary>
	/// <returns>
	/// True if token exists, otherwise false
	/// </returns>
	bool IsRegistered();

	/// <summary>
	/// Display a native push notification
	/// </summary>
	/// <param name="title"></param>
	/// <param name="body"></param>
	/// <param name="data"></param>
	void DisplayPushNotification( string title, string body, object data = null );
}
