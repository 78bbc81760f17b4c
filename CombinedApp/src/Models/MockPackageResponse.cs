/*
 * Supplies a fixed set of sample packages, each tying a centre name and a sector name to a package
 * id and a guide id. MockPackage is the record for one entry. MockPackageResponse exposes the
 * whole set through a static property and keeps no shared state, so reads need no setup and may
 * happen in any order.
 */
using System.Collections.Generic;

namespace CombinedApp.Models
{
    /// <summary>
    /// Sample guide package for testing, pairing centre and sector names with package and guide
    /// ids.
    /// </summary>
    public class MockPackage
    {

        /// <summary>
        /// Free-text display name; the samples mix casing and punctuation, so match it exactly as
        /// written.
        /// </summary>
        public string CentreName { get; set; }

        /// <summary>
        /// Several entries share a sector name, so it does not pick out a single package.
        /// </summary>
        public string SectorName { get; set; }

        /// <summary>
        /// Each sample entry has its own package id; no two are equal.
        /// </summary>
        public int PackageId { get; set; }

        /// <summary>
        /// The guide ids are also all different, and each is a separate number from its entry's
        /// package id.
        /// </summary>
        public int GuideId { get; set; }
    }

    /// <summary>
    /// The list holds seven entries, and callers see them in the order written here.
    /// </summary>
    public static class MockPackageResponse
    {
        /// <summary>
        /// Builds a new list on every read, so a caller changing it never affects later reads.
        /// </summary>
        public static List<MockPackage> MockPackages =>
                new List<MockPackage>
                {
                    new MockPackage {
                        // Every entry sets all four properties, so none is left at its default
                        // value.
                        GuideId =1000000092,
                        PackageId =1200000235,
                        CentreName="Sample Org - Test Trust Data for Demo Purposes Only",
                        SectorName="Adult Antimicrobial Guide"
                    },
                    new MockPackage {
                        GuideId =100000086,
                        PackageId =1200000248,
                        CentreName="Riverside Care Group",
                        SectorName="Adult Antimicrobial Guide"
                    },
                    new MockPackage {
                        GuideId =100000068,
                        PackageId =1200000314,
                        CentreName="Lakeside Care Group",
                        SectorName="Adult Antimicrobial Guide"
                    },
                    new MockPackage {
                        GuideId =1000000072,
                        PackageId =1200000193,
                        CentreName="hillcrest upload",
                        SectorName="Antimicrobial"
                    },
                    new MockPackage {
                        GuideId =1000000098,
                        PackageId =1200000246,
                        CentreName="Meadowbrook Clinic",
                        SectorName="Diabetes"
                    },
                    new MockPackage {
                        GuideId =1000000123,
                        PackageId =1200000341,
                        CentreName="Sample Org New (RX)",
                        SectorName="Antimicrobial"
                    },
                    new MockPackage {
                        GuideId =1000000128,
                        PackageId =1200000350,
                        CentreName="Oakdale & Westbury",
                        SectorName="Adult Antimicrobial Guide"
                    },
                };
    }
}
