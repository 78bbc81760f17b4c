/*
 * Stored record of one search: the term, the id, unique id and title of the row tapped, when it
 * happened, and the user profile's guid.
 */
using CombinedApp.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CombinedApp.DAL.Entities
{
	public class SearchResult
	{
		[Key]
		public int Id { get; set; }
		public string SearchTerm { get; set; }
		public int TappedRowId { get; set; }
		public string TappedRowUniqueId { get; set; }
		public string TappedRowTitle { get; set; }
		public DateTime DateTime { get; set; }
		public string UserProfileGuid { get; set; }

	}
}
