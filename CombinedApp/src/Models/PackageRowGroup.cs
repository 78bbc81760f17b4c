/*
 * A list of rows with a Title; the constructor copies the given rows in.
 */
using System.Collections.Generic;

namespace CombinedApp.Models
{
    public class PackageRowGroup : List<PackageRow>
    {
        public PackageRowGroup(string title, List<PackageRow> packageRows) : base(packageRows)
        {
            Title = title;
        }

        public string Title { get; set; }
    }
}
