/*
 * Orders the app's stages, and each member shares its name with the screen enum that stage uses.
 */
namespace CombinedApp.Helpers;

public enum Stage
{
    LoginScreens,
    RegistrationScreens,
    OrganisationScreens,
    MainScreens
}
