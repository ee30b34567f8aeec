// Stand-in for Xamarin.CommunityToolkit: TabViewItem, one page of a TabView holding a single view.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// One tab of a <see cref="TabView"/>. It is a ContentView whose Content is the tab's view; the
    /// TabView shows the selected item itself, so the tree reads TabView → TabViewItem → Content.
    /// </summary>
    [ContentProperty("Content")]
    public class TabViewItem : ContentView
    {
    }
}
