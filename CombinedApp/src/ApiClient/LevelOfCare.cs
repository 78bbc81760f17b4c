/*
 * A level of care option that adds nothing to LookupOption.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;


    public class LevelOfCare : LookupOption
    {
    }
}
