namespace CombinedApp.Services;

/// <summary>
/// Keeps the profile in sync with the API and Cognito.
/// </summary>
public interface IProfileService
{
    /// <summary>
    /// Upload user profile to Api    
    /// </summary>
    Task UpdateApiProfile();

    /// <summary>
    /// Overwrite user Cognito profile
    /// </summary>
    Task<bool> UpdateCognitoProfile( bool updateBookmarks = false, bool updateNotes = false );

    /// <summary>
    /// Delete user Cognito profile
    /// </summary>
    Task<bool> DeleteCognitoProfile();
}
