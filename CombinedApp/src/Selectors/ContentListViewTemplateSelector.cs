/*
 * Chooses how each list row is drawn: rows with an icon path get IconTemplate, all others get
 * Template.
 */
using CombinedApp.Models;
using CombinedApp.Services;
using Xamarin.Forms;

namespace CombinedApp.Selectors
{
    internal class ContentListViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IconTemplate { get; set; }

        public DataTemplate Template { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast requires every bound item to be a PackageRow; a null or empty IconPath
            // falls through to Template.
            if (!string.IsNullOrEmpty(((PackageRow)item).IconPath))
            {
                return IconTemplate;
            }

            return Template;
        }
    }
}
