/*
 * Describes the user profile stored on the server. Nullable ids and strings are left null when
 * unset. It also tracks the current MO and guide, and which guides were downloaded. It holds PINs
 * for secure guides and for medical devices.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.Interfaces;

public interface IServerProfile
{
    string? Name { get; set; }

    int? GradeId { get; set; }

    int? ProfessionId { get; set; }

    int? PracticeAreaId { get; set; }

    string? CurrentShortCode { get; set; }

	/// <summary>
	/// Maps guide id to a flag, which pairs with the active state that IPackageRepository sets on
	/// download.
	/// </summary>
	Dictionary<int, bool>? DownloadedGuideIds { get; set; }

	/// <summary>
	/// Maps a guide id to the PIN entered for that secure guide.
	/// </summary>
	Dictionary<int, string>? SecureGuidePins { get; set; }

	List<MedicalDevicePinAndDate>? MedicalDevicePins { get; set; }

	string? CurrentMoMasterKey { get; set; }

	/// <summary>
	/// The current guide and package ids are not nullable, unlike most ids here.
	/// </summary>
	int CurrentGuideId { get; set; }

	int CurrentPackageId { get; set; }

	string? CurrentGuideSiteMasterKey { get; set; }

	Guid? VisitorId { get; set; }


	int? GenderId { get; set; }

	int? AgeRangeId { get; set; }

	int? InstitutionId { get; set; }

	int? RegionId { get; set; }

	int? LevelOfCareId { get; set; }

	int? MedicalUnitId { get; set; }

	int? ProfileTypeId { get; set; }

	int? CategoryId { get; set; }

	int? CategorySpecialityId { get; set; }

	int? CategoryServiceTypeId { get; set; }

	string? FirstName { get; set; }

	string? LastName { get; set; }

	string? Email { get; set; }
}
