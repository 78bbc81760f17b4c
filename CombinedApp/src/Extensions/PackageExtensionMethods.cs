/*
 * Maps API models into local entities and builds a log-friendly profile string. Package rows are
 * converted block by block, and each row is stamped with the package, guide and organisation short
 * code passed in, since the API block carries none of these. The profile string is built by
 * reflection over UserProfile's public properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CombinedApp.ApiClient;
using CombinedApp.DAL.Entities;
using CombinedApp.Models;

namespace CombinedApp.Extensions
{
    public static class PackageExtensionMethods
    {
        /// <summary>
        /// Every row in the response gets the same packageId, guideId and orgShortCode.
        /// </summary>
        public static List<PackageRow> ToPackageRow(this UpdateResponse updateResponse, int packageId, int guideId, string orgShortCode)
        {
            return updateResponse.PackageRows.Select(m => m.ToPackageRow(packageId, guideId, orgShortCode)).ToList();
        }

        public static PackageRow ToPackageRow(this AppBlockModel model, int packageId, int guideId, string orgShortCode)
        {
            return new PackageRow
            {
                PackageId = packageId,
                GuideId = guideId,
                Title = model.Title,
                UniqueId = model.UniqueId,
                ContentHtml = model.ContentHtml,
                HasChildren = model.HasChildren,
                IconPath = model.IconPath,
                Id = model.Id,
                IsOpen = model.IsOpen,
                Level = model.Level,
                Order = model.Order,
                ParentId = model.ParentId,
                IsDrug = model.IsDrug,
                IsMedicalDevice = model.IsMedicalDevice,
                OrganisationShortCode = orgShortCode,
                TitleCss = model.TitleCss,
            };
        }

        /// <summary>
        /// Keeps value-type and string properties that are not null, in the order reflection
        /// returns them, and joins them as Name:Value pairs; for example, properties P="x" and Q=2
        /// would give "P:x,Q:2". Other class-typed properties are skipped.
        /// </summary>
        public static string ToPropertyString(this UserProfile profile)
        {
            var props = typeof(UserProfile).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => (!p.PropertyType.IsClass || p.PropertyType == typeof(string)) && p.GetValue(profile) != null)
                .Select(prop => $"{prop.Name}:{prop.GetValue(profile).ToString()}");

            return string.Join(",", props);
        }
    }
}
