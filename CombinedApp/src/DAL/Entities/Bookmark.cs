/*
 * Stored bookmark tied to a package and a guide. The humanised date, organisation and sector names
 * and current-guide flag are NotMapped, so none is a stored column.
 */
using CombinedApp.Interfaces;
using Humanizer;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CombinedApp.DAL.Entities
{
	public class Bookmark : IServerBookmark
	{
		public int PackageId { get; set; }
		public int GuideId { get; set; }
		public string UniqueId { get; set; }
		public string Title { get; set; }
		public DateTime Created { get; set; }
		[NotMapped]
		public string CreatedHumanised => Created.Humanize();
		public int? Order { get; set; }
		[NotMapped]
		public string OrganisationName { get; set; }
		[NotMapped]
		public string SectorName { get; set; }
		[NotMapped]
		public bool IsInCurrentGuide => App.UserProfile.CurrentGuideId == GuideId;
	}
}
