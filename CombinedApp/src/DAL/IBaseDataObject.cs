/*
 * Gives stored data objects an integer Id that callers can read and set.
 */
namespace CombinedApp.DAL;

public interface IBaseDataObject
{
    int Id { get; set; }
}
