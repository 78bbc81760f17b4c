// Stand-in for Xamarin.Forms' Android activity (FormsAppCompatActivity in Xamarin.Forms.Platform.Android): it hosts
// the Forms Application - LoadApplication makes it Application.Current and shows its MainPage - passes the activity
// lifecycle on as the app's Start/Sleep/Resume, and gives the back button to the shown page first. What a renderer
// does for the pages is done by ShownPages.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        ShownPages _pages;
        bool _started;
        bool _stopped;

        /// <summary>The Forms application this activity hosts.</summary>
        public Application FormsApplication => _application;

        /// <summary>The page this activity shows (the application's MainPage, or the top modal page).</summary>
        public Page ShownPage => _pages?.Top;

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            _pages?.Detach();
            _application = application;
            Application.Current = application;
            _pages = new ShownPages(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
            else if (_stopped)
            {
                _stopped = false;
                _application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            _application?.SendSleep();
        }

        /// <summary>The shown page handles back first (pops a page, closes a drawer); otherwise the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (ShownPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
