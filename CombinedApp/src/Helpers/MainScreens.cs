/*
 * Names the one screen of the main stage, the master-detail page.
 */
namespace CombinedApp.Helpers;

public enum MainScreens
{
    MainMasterDetailPage
}
