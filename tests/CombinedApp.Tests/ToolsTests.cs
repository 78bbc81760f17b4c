using CombinedApp.Interfaces;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views.Content;
using Prism.Ioc;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace CombinedApp.Tests
{
    public class ToolsTests
    {
        readonly ITestOutputHelper _out;
        public ToolsTests(ITestOutputHelper output) { _out = output; }

        /// <summary>
        /// Starts the app and makes the DEMO guide 1000 (package 2000) current through the app's own
        /// services, then opens it the way LoadPackage does; returns on its content list.
        /// </summary>
        static async Task<PhoneApp> StartWithGuideAsync()
        {
            var phone = await PhoneApp.StartAsync();
            var container = ContainerLocator.Container;
            var updates = await container.Resolve<IHttpService>().UpdateCheckWrapper("DEMO", 1000, 0);
            var guides = container.Resolve<IGuideUpdateService>();
            Assert.True(await guides.ProcessGuideUpdateResponse(updates, false, new List<int> { 1000 }));
            await ((CombinedApp.Droid.Services.AndroidDownloadTaskManager)container.Resolve<IDownloadTaskManager>()).WhenIdle();
            await guides.CheckGuideForSecurePinAndDisclaimer(2000);
            await guides.LoadPackage(1000, 2000);
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            return phone;
        }

        [Fact]
        public async Task Explore()
        {
            var phone = await StartWithGuideAsync();
            var vm = await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            await phone.SettledAsync();
            _out.WriteLine(phone.Activity.ShownPage.GetType().Name);
            await PhoneApp.Until(() => vm.Items != null);
            foreach (var i in vm.Items ?? new()) _out.WriteLine($"{i.Title} {i.Level}");
            _out.WriteLine(string.Join(",", Directory.GetFiles(Path.Combine(phone.AppData, "calc"))));
        }
    }
}
