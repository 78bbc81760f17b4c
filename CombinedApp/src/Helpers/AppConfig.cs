/*
 * Fixed app settings: selects the MG variant and returns constant page-name strings for the guide
 * list and master-detail pages.
 */
namespace CombinedApp.Helpers
{
    public static class AppConfig
    {
        public const AppName CurrentAppName = AppName.MG;

        public static string GetGuidesPage
        {
            get
            {
                return "MoGuideListPage";
            }
        }

        public static string GetMasterDetailPage
        {
            get
            {
                return "MainMasterDetailPage";
            }
        }


    }
}
