using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Internals.Preserve(AllMembers = true)]

namespace Xamarin.CommunityToolkit.Initializer
{
	/// <summary>
	/// Preserve with AllMembers keeps the linker from stripping this class and its members, since
	/// nothing calls it directly.
	/// </summary>
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			XCT.Init();
		}
	}
}
