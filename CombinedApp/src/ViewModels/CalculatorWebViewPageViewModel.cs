using System;
using System.IO;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Models;
using CombinedApp.Resources;
using CombinedApp.ApiClient;
using CombinedApp.Services;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.IO.Compression;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Shows a calculator HTML page stored under the app data folder and records each view.
    /// </summary>
    public class CalculatorWebViewPageViewModel : ViewModelBase
    {
        private readonly IMetricRepository _metricDb;


        private UrlWebViewSource _htmlSource;

        public UrlWebViewSource HtmlSource
        {
            get => _htmlSource;
            set => SetProperty(ref _htmlSource, value);
        }

        #region Commands

        /// <summary>
        /// Each read builds a new command instance, so a binding that reads the property again gets
        /// a different object.
        /// </summary>
        public DelegateCommand SizeChangedCommand => new DelegateCommand(ExecuteSizeChangedCommand);

        private void ExecuteSizeChangedCommand()
        {
            // True when the display is not in landscape, so bound elements hide when the device
            // turns sideways.
            HideOnLandscape = DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape;

        }
        private bool _hideOnLandscape;

        public bool HideOnLandscape
        {
            get => _hideOnLandscape;
            set => SetProperty(ref _hideOnLandscape, value);
        }

        #endregion

        public CalculatorWebViewPageViewModel(INavigationService navigationService, IMetricRepository metricRepository)
            : base(navigationService)
        {
            _metricDb = metricRepository;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() != NavigationMode.Back)
            {
                // A missing calculator leaves Title null and skips both loading and the metric; a
                // value of another type makes the cast throw.
                var calculator = (Calculator)parameters["calculator"];
                Title = calculator?.Title;
                if (calculator != null)
                {
                    try
                    {
                        var htmlSource = new UrlWebViewSource();
                        // The page is looked up by key, e.g. key abc gives
                        // <AppDataDirectory>/calc/abc.html.
                        string filePath = Path.Combine(FileSystem.AppDataDirectory, "calc", calculator.Key + ".html");
                        var exists = File.Exists(filePath);
                        var prefix = "file://";
                        // The file URL is built whether or not the file is present.
                        htmlSource.Url =  prefix + filePath ;
                        HtmlSource = htmlSource;
                    }
                    catch (Exception)
                    {                   
                        throw;                    
                    }


                    // Each navigation resolves the metric recorder in its own scope, disposed once
                    // the call completes.
                    using (var sc = ContainerLocator.Container.CreateScope())
                    {
                        var _recordMetric = sc.Resolve<IRecordMetric>();
                        // One view metric is recorded on each forward navigation to this page.
                        await _recordMetric.RecordMetric(MetricType.Calculator_View, calculator.Key, ref1: calculator.Id);
                    }
                    // Cleared only after the metric call returns, so an exception there leaves
                    // IsBusy unchanged.
                    IsBusy = false;
                }

            }
            // On forward navigation this runs after the metric is recorded; on back navigation it
            // runs at once.
            base.OnNavigatedTo(parameters);
        }
        
    }
}
