/*
 * Holds one walkthrough screen: title, description, icon file name, last-screen flag and optional
 * formatted text.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CombinedApp.Models
{
    public class WalkthroughModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string IconFilename { get; set; }

        public bool IsLastScreen { get; set; }
        public FormattedString FormattedDescription { get; set; }
        /// <summary>
        /// This is metadata only; an unset bool is already false.
        /// </summary>
        [DefaultValue(false)]
        public bool IsFormatted { get; set; }
    }
}
