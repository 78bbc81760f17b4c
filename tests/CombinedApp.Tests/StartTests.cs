/*
 * Checks what a first start of the app shows: the walkthrough carousel on its first item, and an
 * on-disk SQLite database whose tables cover the data model.
 */
using CombinedApp.DAL;
using CombinedApp.ViewModels;
using CombinedApp.Views.Walkthrough;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CombinedApp.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstStartShowsTheWalkthroughOnItsFirstItem()
        {
            var phone = await PhoneApp.StartAsync();

            var vm = await phone.WaitForAsync<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
            Assert.Equal(CombinedApp.Helpers.Constants.WalkthroughItems[0].Title, vm.CurrentItem.Title);
            // The start's migration made a table for every entity.
            using var db = new DataContext();
            // sqlite_master lists the database's tables, and the column is aliased Value so that
            // SqlQueryRaw can map it to string.
            var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
            Assert.All(db.Model.GetEntityTypes(), e => Assert.Contains(e.GetTableName(), tables));
        }
    }
}
