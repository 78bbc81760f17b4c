/*
 * Local user profile holding identity fields, the chosen lookup values and the current site,
 * package and guide. CurrentGuide lazily loads the package for CurrentPackageId through a
 * repository resolved from a Prism container scope, then caches it in a private field. Setting
 * CurrentPackageId or CurrentGuideId empties that cache, so the next read of CurrentGuide queries
 * again. The constructor starts every collection empty and the state as logged out.
 */
using CombinedApp.ApiClient;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CombinedApp.DAL.Entities
{
	public class UserProfile : IServerProfile
	{
		/// <summary>
		/// Collections are created here so code can add to a new profile without null checks.
		/// </summary>
		public UserProfile()
		{
			DownloadedGuideIds = new Dictionary<int, bool>();
			SecureGuidePins = new Dictionary<int, string>();
			SnsSubscriptions = new Dictionary<string, string>();
			MedicalDevicePins = new List<MedicalDevicePinAndDate>();
			UserState = UserState.LoggedOut; //default to logged out
		}


		public int? Id { get; set; }

		[Display(Name = "Name", Prompt = "Please Enter Name")]
		public string Name { get; set; }
		public string UserGuid { get; set; }
		public int? GradeId { get; set; }
		public Grade Grade { get; set; }
		public int? ProfessionId { get; set; }
		public virtual Profession Profession { get; set; }
		public int? PracticeAreaId { get; set; }
		public virtual PracticeArea PracticeArea { get; set; }
		public virtual AppSiteModel CurrentMO { get; set; }
		public string CurrentMoMasterKey { get; set; }
		private int _currentPackageId;
		public int CurrentPackageId
		{
			get { return _currentPackageId; }
			set
			{
				_currentPackageId = value;
				_currentGuide = null; //clear the cache of the current guide
				return;
			}
		}

		private int _currentGuideId;
		/// <summary>
		/// CurrentGuide loads by CurrentPackageId; this id takes no part in that lookup, yet
		/// setting it still empties the cached guide.
		/// </summary>
		public int CurrentGuideId
		{
			get { return _currentGuideId; }
			set
			{
				_currentGuideId = value;
				_currentGuide = null; //clear the cache of the current guide
				return;
			}
		}
		public string CurrentGuideSiteMasterKey { get; set; } //used to re-set the current background image from a secure MD code

		public string CurrentShortCode { get; set; }

		[JsonIgnore]
		private PackageModel _currentGuide;
		public virtual PackageModel CurrentGuide
		{
			//added to cache the current guide, need to avoid calls to the local db after the guide is loaded
			get
			{
				// A cached guide is returned without touching the database until one of the two id
				// setters clears it.
				if (_currentGuide != null)
					return _currentGuide;

				using (var scope = ContainerLocator.Container.CreateScope()) //needs to be the same connection for all queries
				{
					var guideRepo = scope.Resolve<IPackageRepository>();
					// If Get returns null the field stays null, so every later read queries again
					// until a guide is found.
					_currentGuide = guideRepo.Get(CurrentPackageId);

				}

				return _currentGuide;


			}
		}
		public virtual AppSiteModel CurrentGuideSite { get; set; }
		public Dictionary<int, bool> DownloadedGuideIds { get; set; }
		public Dictionary<string, string> SnsSubscriptions { get; set; }
		public Dictionary<int, string> SecureGuidePins { get; set; }
		/// <summary>
		/// Starts as UserState.LoggedOut from the constructor unless a caller sets it.
		/// </summary>
		public UserState UserState { get; set; }
		public Guid? VisitorId { get; set; }
		public List<MedicalDevicePinAndDate> MedicalDevicePins { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }

		/// <summary>
		/// Each lookup from here on pairs a navigation entity with a nullable id, so a profile can
		/// leave any of them unset.
		/// </summary>
		public Organisation Institution { get; set; }
		public int? InstitutionId { get; set; }
		public RegionDetail Region { get; set; }
		public int? RegionId { get; set; }
		public LevelOfCare LevelOfCare { get; set; }
		public int? LevelOfCareId { get; set; }
		public ActiveMasterSiteModel MedicalUnit { get; set; }
		public int? MedicalUnitId { get; set; }
		public ProfileType ProfileType { get; set; }
		public int? ProfileTypeId { get; set; }
		public Category Category { get; set; }
		public int? CategoryId { get; set; }
		public CategorySpeciality CategorySpeciality { get; set; }
		public int? CategorySpecialityId { get; set; }
		public CategoryServiceType CategoryServiceType { get; set; }
		public int? CategoryServiceTypeId { get; set; }
		public AgeRange AgeRange { get; set; }
		public int? AgeRangeId { get; set; }
		public Gender Gender { get; set; }
		public int? GenderId { get; set; }

	}
}
