using Microsoft.Maui.Controls.PlatformConfiguration;
using iOSSpecific = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace WeltaTix.Controls
{
    /// <summary>
    /// An Entry drawn without its own background or underline, for use inside the app's bordered boxes.
    /// </summary>
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
            BackgroundColor = Colors.Transparent;
        }
    }

    /// <summary>
    /// An Editor drawn without its own background or underline.
    /// </summary>
    public class BorderlessEditor : Editor
    {
        public BorderlessEditor()
        {
            BackgroundColor = Colors.Transparent;
        }
    }

    /// <summary>
    /// A TimePicker drawn without its own background or underline.
    /// </summary>
    public class BorderlessTimePicker : TimePicker
    {
        public BorderlessTimePicker()
        {
            BackgroundColor = Colors.Transparent;
        }
    }

    /// <summary>
    /// A NavigationPage presented as a form sheet where the platform has sheets (tablets).
    /// </summary>
    public class NavigationPageSheet : NavigationPage
    {
        public NavigationPageSheet(Page root) : base(root)
        {
            iOSSpecific.Page.SetModalPresentationStyle(On<iOS>(), iOSSpecific.UIModalPresentationStyle.FormSheet);
        }
    }
}
