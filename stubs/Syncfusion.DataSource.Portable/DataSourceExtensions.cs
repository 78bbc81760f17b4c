// Stand-in for Syncfusion DataSource (Syncfusion.DataSource.Portable): the list extension the code calls.
using System.Collections;

namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensions
    {
        /// <summary>Moves the item at oldIndex to newIndex; the items between shift by one.</summary>
        public static void MoveTo(this IList list, int oldIndex, int newIndex)
        {
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
