namespace CombinedApp.Services;

/// <summary>
/// Startup sequence steps for guide state.
/// </summary>
public interface IStartupPageService
{
	/// <summary>
	/// Save and download any guides from the profile
	/// </summary>
	/// <returns></returns>
	Task SyncGuidesFromProfile();

	/// <summary>
	/// Set current guide and package
	/// </summary>
	/// <returns></returns>
	Task ActivateCurrentGuide();

	/// <summary>
	/// Move to the correct page based on what is downloaded and stored in prefs
	/// </summary>
	/// <returns></returns>
	Task NavigateToCorrectGuidePage();
}
