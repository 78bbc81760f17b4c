/*
 * Holds the database file name as a static, writable app-wide setting.
 */
namespace CombinedApp
{
    public class AppSettings
    {
        public AppSettings()
        {
        }

        public static string DatabaseName = "CombinedAppDb.db";
    }
}
