/*
 * Inherits IGenericRepository over FileDownload unchanged; FileDownloadRepository implements it
 * with base behaviour.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL;

public interface IFileDownloadRepository : IGenericRepository<FileDownload>
{
}
