/*
 * Queues file downloads, either batched or right away. It also checks a guide and package for
 * updates, and clears pending tasks.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.Interfaces;

public interface IDownloadTaskManager
{
    Task ScheduleDownloads( IList<FileDownload> files, bool immediate = false );
    Task UpdateCheck( string shortCode, int currentGuideId, int currentPackageId );
    void ClearTasks();
}
