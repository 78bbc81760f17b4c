/*
 * A grade option that adds nothing to LookupOption.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;


    public class Grade : LookupOption
    {
    }
}
