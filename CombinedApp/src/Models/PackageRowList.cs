/*
 * A list of rows with a heading and subheading; Rows returns this list itself, so changes made
 * through it change this object.
 */
using System.Collections.Generic;

namespace CombinedApp.Models
{
    public class PackageRowList : List<PackageRow>
    {
        public PackageRowList() { }

        public PackageRowList(string heading, IEnumerable<PackageRow> rows) : base(rows)
        {
            Heading = heading;
        }

        public string Heading { get; set; }

        public string SubHeading { get; set; }

        public List<PackageRow> Rows => this;
    }
}
