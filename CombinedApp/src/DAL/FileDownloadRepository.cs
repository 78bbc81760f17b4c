using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Queued file downloads use the inherited generic data access unchanged.
	/// </summary>
	public class FileDownloadRepository : GenericRepository<FileDownload>, IFileDownloadRepository
	{
		public FileDownloadRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
