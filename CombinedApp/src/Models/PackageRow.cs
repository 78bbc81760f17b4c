/*
 * Describes one row linked to a parent row by ParentId and to its package by PackageId, with
 * HasChildren, Order and Level describing its place among other rows. Members marked NotMapped are
 * left out by the data mapping and are only filled in memory, such as FormattedLabel and IconPath,
 * which PackageRowExtensions sets for display.
 */
using CombinedApp.ApiClient;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Xamarin.Forms;

namespace CombinedApp.Models
{
    public class PackageRow
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public bool HasChildren { get; set; }
        public string UniqueId { get; set; }
        public string Title { get; set; }
        public string ContentHtml { get; set; }
        public string IconPath { get; set; }
        public bool IsOpen { get; set; }
        public int Order { get; set; }
        public int Level { get; set; }
        public bool IsDrug { get; set; }
        public string OrganisationShortCode { get; set; }

        public virtual PackageModel Package { get; set; }
        /// <summary>
        /// ForeignKey names the Package navigation property, so PackageId is the key that property
        /// joins through.
        /// </summary>
        [ForeignKey("Package")] public int PackageId { get; set; }
        public int GuideId { get; set; }
        /// <summary>
        /// Built by ToFormattedPackageRow and not stored.
        /// </summary>
        [NotMapped] public FormattedString FormattedLabel { get; set; }
        /// <summary>
        /// Read from the shared App.UserProfile on every access rather than held, so it follows
        /// changes to the current package.
        /// </summary>
        [NotMapped]
        public bool IsInCurrentGuide => App.UserProfile.CurrentPackageId == PackageId;
        public string TitleCss { get; set; }
        public bool IsMedicalDevice { get; set; }
        // Display-only fields of generated rows (recent searches); never stored.
        [NotMapped] public string Summary { get; set; }
        [NotMapped] public string GuideName { get; set; }
        [NotMapped] public string Group { get; set; }
        [NotMapped] public int? PreviousId { get; set; }
        [NotMapped] public int? NextId { get; set; }
        [NotMapped] public string OdsCode { get; set; }
        [NotMapped] public string GuidelineUrl { get; set; }
    }
}
