namespace CombinedApp.Models
{
    /// <summary>
    /// No access modifier makes this internal, so only this assembly can use it.
    /// </summary>
    class MenuModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public string View { get; set; }
    }
}
