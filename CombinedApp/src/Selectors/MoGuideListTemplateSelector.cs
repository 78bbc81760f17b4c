/*
 * Picks each list item's template from PackageModel.IsActive: active packages use
 * DownloadedTemplate, and inactive ones use Template.
 */
using CombinedApp.ApiClient;
using CombinedApp.Models;
using Xamarin.Forms;

namespace CombinedApp.Selectors
{
    internal class MoGuideListTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DownloadedTemplate { get; set; }

        public DataTemplate Template { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast requires every bound item to be a PackageModel.
            if (!((PackageModel)item).IsActive)
            {
                return Template;
            }

            return DownloadedTemplate;            
        }
    }
}
