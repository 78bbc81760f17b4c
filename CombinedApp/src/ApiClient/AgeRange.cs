/*
 * An age range option that adds nothing to LookupOption.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;


    public class AgeRange : LookupOption
    {
    }
}
