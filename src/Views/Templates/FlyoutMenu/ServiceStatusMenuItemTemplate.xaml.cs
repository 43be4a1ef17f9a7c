/*
 * Flyout menu item view whose constructor only loads its XAML markup.
 */
namespace WeltaTix.Views.Templates.FlyoutMenu;

public partial class ServiceStatusMenuItemTemplate : ContentView
{
    public ServiceStatusMenuItemTemplate()
    {
        InitializeComponent();
    }
}
