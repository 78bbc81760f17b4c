/*
 * Calls the Xamarin Community Toolkit's XCT.Init through a single instance method.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
