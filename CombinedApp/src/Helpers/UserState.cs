/*
 * Tells whether the user is logged out, logged in, anonymous, or has an expired login.
 */
namespace CombinedApp.Helpers;

public enum UserState
{
    LoggedOut,
    LoggedIn,
    Anonymous,
    LoginExpired
}
