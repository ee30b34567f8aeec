/*
 * Wraps the Xamarin Community Toolkit's XCT.Init call in a single method.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			global::Xamarin.CommunityToolkit.Helpers.XCT.Init();
		}
	}
}
