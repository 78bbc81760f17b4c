namespace CombinedApp.ApiClient
{
    using System = global::System;
    using System.Collections.Generic;


    /// <summary>
    /// The Mexico profile lookup lists held in memory (App.MexicoData); each list is named after
    /// the table it comes from.
    /// </summary>
    public class MexicoDataModel
    {
        public List<Organisation> Institutions { get; set; } = new List<Organisation>();

        public List<RegionDetail> Delegations { get; set; } = new List<RegionDetail>();

        public List<LevelOfCare> LevelsOfCare { get; set; } = new List<LevelOfCare>();

        public List<ProfileType> ProfileTypes { get; set; } = new List<ProfileType>();

        public List<Category> Categories { get; set; } = new List<Category>();

        public List<CategorySpeciality> CategorySpecialities { get; set; } = new List<CategorySpeciality>();

        public List<CategoryServiceType> CategoryServiceTypes { get; set; } = new List<CategoryServiceType>();

        public List<Gender> Genders { get; set; } = new List<Gender>();

        public List<AgeRange> AgeRanges { get; set; } = new List<AgeRange>();
    }
}
