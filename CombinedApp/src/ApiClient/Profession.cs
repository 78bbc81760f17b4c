/*
 * Adds no members to LookupOption; only the type name differs.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;


    public class Profession : LookupOption
    {
    }
}
