// Stand-in for Xamarin.CommunityToolkit: XCT.Init, the call that makes sure the toolkit assembly is loaded.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>True once Init has been called.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>Referencing this method loads the toolkit assembly, so its XAML namespace resolves.</summary>
        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
