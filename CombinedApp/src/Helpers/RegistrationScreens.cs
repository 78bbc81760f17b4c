/*
 * Names the one screen of the registration stage, the registration page.
 */
namespace CombinedApp.Helpers;

public enum RegistrationScreens
{
    RegistrationPage
}
