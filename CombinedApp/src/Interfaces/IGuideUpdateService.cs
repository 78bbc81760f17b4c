/*
 * Applies update responses to stored guides. During a login sync it can use a set of active guide
 * ids. It also checks a package for a secure PIN and disclaimer. Finally, it sets or loads a given
 * guide and package as the current one.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.Interfaces;

public interface IGuideUpdateService
{
	Task<bool> ProcessGuideUpdateResponse(ICollection<UpdateResponse> updateResponse, bool isLoginSync = false, ICollection<int>? activeGuideIds = null);

	Task<bool> CheckGuideForSecurePinAndDisclaimer(int packageId);

	Task<bool> SetPackageAsCurrentGuide(int packageId, int guideId);

	Task LoadPackage(int guideId, int packageId);
}
