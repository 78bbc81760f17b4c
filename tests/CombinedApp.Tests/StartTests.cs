using CombinedApp.ViewModels;
using CombinedApp.Views.Walkthrough;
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
            Assert.True(File.Exists(App.DatabasePath));
        }
    }
}
