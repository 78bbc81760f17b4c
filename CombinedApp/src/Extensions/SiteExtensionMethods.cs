/*
 * Converts an active site into an AppSiteModel marked active, copying its ids and names; a null
 * site yields an empty, default-constructed model instead of null.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.Extensions
{
    public static class SiteExtensionMethods
    {
        public static AppSiteModel ToAppSiteModel(this ActiveSiteModel activeSite)
        {
            if (activeSite == null)
                return new AppSiteModel();

            return new AppSiteModel
            {
                Id = activeSite.Id,
                IsActive = true,
                MasterKey = activeSite.MasterKey,
                OrganisationName = activeSite.OrganisationName,
                OrganisationMasterKey = activeSite.OrgMasterKey,
                Name = activeSite.Name
            };
        }
    }
}
