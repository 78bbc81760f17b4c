/*
 * Plain data holder for a menu entry's id, name, icon and view.
 */
namespace CombinedApp.Models
{
    class MenuModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public string View { get; set; }
    }
}
