/*
 * Names the screens of the login stage: a walkthrough carousel and sign-in.
 */
namespace CombinedApp.Helpers;

public enum LoginScreens
{
    WalkthroughCarouselPage,
    SignInPage
}
