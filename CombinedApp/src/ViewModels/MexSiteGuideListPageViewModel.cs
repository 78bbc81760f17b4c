/*
 * Lists the guides published for the organisation of the medical unit chosen during registration,
 * and downloads either all of them or the user's multi-selection. Forward navigation fetches
 * guides by the unit's OrgMasterKey. If none come back, it shows an alert and sets
 * App.HasNoGuidesAlertBeenDisplayed instead of filling Guides. A download runs an update check for
 * the first selected package and passes the response to IGuideUpdateService. With several packages
 * it then navigates to SelectPackagePage; with one, it runs the PIN and disclaimer check and loads
 * that package directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Resources;
using CombinedApp.Services;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
	public class MexSiteGuideListPageViewModel : ViewModelBase
	{
		#region  Binding Properties

		private List<PackageModel> _guides;

		public List<PackageModel> Guides
		{
			get => _guides;
			set => SetProperty(ref _guides, value);
		}

        /// <summary>
        /// Holds the picker's selected items as plain objects; ExecuteDownloadCommand casts each
        /// one to PackageModel.
        /// </summary>
        public ObservableCollection<object> SelectedGuides
        {
            get => _selectedGuides;
            set => SetProperty(ref _selectedGuides, value);
        }

        /// <summary>
        /// Starts as an empty collection so the Count checks work before the view binds a
        /// selection.
        /// </summary>
        private ObservableCollection<object> _selectedGuides = new ObservableCollection<object>();
        private readonly IHttpService _http;
        private readonly IPackageRepository _packageDb;
        private readonly IPageDialogService _dialogService;
        private readonly IGuideUpdateService _guideUpdateService;
        private string _centreName;
        private AppSiteModel _site;
        private bool _isItemSelected;
        private bool _noGuidesForOrganisation;

		#endregion

		public bool NoGuidesForOrganisation
		{
			get => _noGuidesForOrganisation;
			set => SetProperty(ref _noGuidesForOrganisation, value);
		}

		public AppSiteModel Site
		{
			get => _site;
			set => SetProperty(ref _site, value);
		}

		public string CentreName
		{
			get => _centreName;
			set => SetProperty(ref _centreName, value);
		}

		#region Commands
		public DelegateCommand<object> SelectionChangedCommand => new DelegateCommand<object>( ExecuteSelectionChangedCommand );
		public DelegateCommand<string> DownloadCommand => new DelegateCommand<string>(ExecuteDownloadCommand);
		#endregion

		public bool IsItemSelected
		{
			get => _isItemSelected;
			set => SetProperty(ref _isItemSelected, value);
		}


		public MexSiteGuideListPageViewModel(INavigationService navigationService, IPackageRepository packageRepository,
			IPageDialogService pageDialogService, IGuideUpdateService guideUpdateService, IHttpService http) :
			base(navigationService)
		{
			// A null localised title falls back to an empty string.
			Title = AppResources.DownloadGuides ?? "";
			BusyIndicatorText = AppResources.Loading + "...";
			IsBusy = false;
			_http = http;
			_packageDb = packageRepository;
			_dialogService = pageDialogService;
			_guideUpdateService = guideUpdateService;
			IsItemSelected = false;
			NoGuidesForOrganisation = false;
		}

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// Back navigation keeps the loaded list and skips the request.
			if (parameters.GetNavigationMode() == NavigationMode.Back) return;

			IsBusy = true;
			var guideResult =
				await _http.GetGuidesBySiteMasterKeyAsync(App.UserProfile.MedicalUnit.OrgMasterKey);

			// When no guides are returned, Guides keeps its previous value, which is null on a
			// first visit.
			if (guideResult.Guides.Count > 0)
			{
				Guides = guideResult.Guides.ToList();
			}
			else
			{
				// The alert runs on the UI thread; the flag is set only after the awaited alert
				// completes.
				await Device.InvokeOnMainThreadAsync(async () =>
				{
					await _dialogService.DisplayAlertAsync("No guides for selected Organisation", "At present there is " +
					                                                                               $"no guidance available for {App.UserProfile.CurrentMO.Name}, click OK to find alternative " +
					                                                                               "guides.", "OK");
				});

				App.HasNoGuidesAlertBeenDisplayed = true;
			}

			IsBusy = false;
		}

		#region Command Methods

		private async void ExecuteDownloadCommand(string mode)
		{
			IsBusy = true;
			BusyIndicatorText = AppResources.DownloadingGuide + "...";

			var selectedPackages = new List<PackageModel>();
			// Mode "all" takes every listed guide; any other mode value takes the current
			// selection.
			if (mode == "all")
			{
				// An organisation without guides never set the list.
				foreach (var guide in Guides ?? new List<PackageModel>())
				{
					selectedPackages.Add(guide);
				}
			}
			else
			{
				if (SelectedGuides?.Count > 0)
				{
					foreach (var item in SelectedGuides)
					{
						selectedPackages.Add(item as PackageModel);
					}
				}
			}

			// Starts empty, so when nothing is selected the flow falls through to the failure
			// toast below.
			ICollection<UpdateResponse> newGuides = new List<UpdateResponse>();
			if (selectedPackages.Count > 0)
			{
				// Only the first package's organisation short code and guide id are sent, with 0
				// as the last argument. The response is later processed together with the ids of
				// every selected package.
				newGuides =
					await _http.UpdateCheckWrapper(selectedPackages.First().OrganisationShortCode,
						selectedPackages.First().GuideId, 0).ConfigureAwait(false);
			}

			if (newGuides.Count > 0)
			{
				await _guideUpdateService.ProcessGuideUpdateResponse(newGuides, false, selectedPackages.Select(s => s.GuideId).ToList());

				// With several packages the user chooses one on SelectPackagePage, which receives
				// the list under "selectedPackages". The leading slash resets the navigation stack
				// to the master-detail root.
				if (selectedPackages.Count > 1)
				{
					await Device.InvokeOnMainThreadAsync(async () =>
					{
						var p = new NavigationParameters { { "selectedPackages", selectedPackages } };
						var navigationResult = await NavigationService.NavigateAsync($"/{AppConfig.GetMasterDetailPage}/NavigationPage/SelectPackagePage", p);
						// A failed navigation is not shown to the user; the exception is reported
						// to App Center with the route and a timestamp.
						if (!navigationResult.Success)
						{
							var error = navigationResult.Exception;
							Crashes.TrackError(error, new Dictionary<string, string>
							{
								{"Navigation ERROR", "MoGuideList -> SelectPackagePage" + System.DateTime.Now}
							});
						}

						IsBusy = false;
					}).ConfigureAwait(false);

					//Nothing more to do here
					return;
				}

				// For a single package, loading continues only if the PIN and disclaimer check
				// returns true.
				var isSuccess = await _guideUpdateService.CheckGuideForSecurePinAndDisclaimer(
					selectedPackages.FirstOrDefault()
						.PackageId);

				if (isSuccess)
				{
					BusyIndicatorText = AppResources.Loading + " " + AppResources.Guide + "...";
					// Picks the update entry for the selected guide; if the response has none for
					// it, nothing is loaded and busy state is simply cleared.
					var guideUpdate = newGuides.FirstOrDefault(g => g.GuideId == selectedPackages.FirstOrDefault()?.GuideId);
					if (guideUpdate != null)
					{
						await _guideUpdateService.LoadPackage(guideUpdate.GuideId, guideUpdate.PackageId);
					}
				}

				IsBusy = false;
			}
			else
			{
				IsBusy = false;
				// An empty update response, including the nothing-selected case, ends with a
				// failure toast shown on the UI thread.
				await Device.InvokeOnMainThreadAsync(() =>
				{
					ToastHelper.SendMessage(AppResources.GuideDownloadFailMessage);
				});
			}
		}

		private void ExecuteSelectionChangedCommand(object obj)
		{
			// The command argument is ignored; IsItemSelected is derived only from the bound
			// collection.
			IsItemSelected = SelectedGuides.Count > 0;
		}
		#endregion
	}
}
