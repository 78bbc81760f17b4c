using System.IO;

namespace CombinedApp.DAL.Entities
{
	/// <summary>
	/// A queued file download that tracks attempts, completion, failure and the last error for one
	/// source URL.
	/// </summary>
	public class FileDownload
	{


		//---------------------------------------------------------------------------------------------
		//-------------------------------------- CONSTRUCTORS -----------------------------------------
		//---------------------------------------------------------------------------------------------
		public FileDownload() { }


		/// <summary>
		/// Download file that is attachment to an event message, 
		/// setting destinationFile to sourceUrl file name
		/// </summary>
		public FileDownload(string shortcode, string sourceUrl, int maxEventId = 0)
			: this(shortcode, sourceUrl, null, maxEventId)
		{
		}


		/// <summary>
		/// Add file to queue for downloading; a zip is unpacked into unzipPath
		/// </summary>
		public FileDownload(string shortcode, string sourceUrl, string unzipPath, int maxEventId = 0)
		{
			// A new entry starts unattempted, neither complete nor failed, with no error.
			AttemptCount = 0;
			TargetFile = Path.GetFileName(sourceUrl);
			ErrorDetails = null;
			// Entries built by these constructors are always marked as manual files; other types
			// must be set after construction.
			EventMessageType = "MF"; // Manual file
			IsComplete = false;
			IsFailed = false;
			// Defaults to 0 when the caller gives no event id.
			MaxEventId = maxEventId;
			Shortcode = shortcode;
			SourceUrl = sourceUrl;
			UnzipPath = unzipPath;

		}


		public int Id { get; set; }
		public string Shortcode { get; set; }
		public string SourceUrl { get; set; }
		public string TargetFile { get; set; }
		public bool IsComplete { get; set; }
		public bool IsFailed { get; set; }
		public string EventMessageType { get; set; }
		public int MaxEventId { get; set; }
		public int AttemptCount { get; set; }
		public string ErrorDetails { get; set; }
		public string UnzipPath { get; set; }



	}
}
