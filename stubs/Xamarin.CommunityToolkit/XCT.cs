// Stand-in for Xamarin.CommunityToolkit (Xamarin.CommunityToolkit): XCT.Init; the call only ensures the toolkit assembly is loaded, and nothing else of the toolkit is used.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
