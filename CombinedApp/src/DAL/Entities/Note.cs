/*
 * Stored note on a package within a guide, with creation and modification times. The humanised
 * date, organisation and sector names and current-guide flag are NotMapped, so none is stored.
 */
using CombinedApp.Interfaces;
using Humanizer;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CombinedApp.DAL.Entities
{
	public class Note : IServerNote
	{
		public int Id { get; set; }
		public string Content { get; set; }
		public string UniqueId { get; set; }
		public int PackageId { get; set; }
		public int GuideId { get; set; }
		public string Title { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		[NotMapped]
		public string ModifiedHumanised => Modified.Humanize();
		public int? Order { get; set; }
		[NotMapped]
		public string OrganisationName { get; set; }
		[NotMapped]
		public string SectorName { get; set; }
		[NotMapped]
		public bool IsInCurrentGuide => App.UserProfile.CurrentGuideId == GuideId;
	}
}
