namespace WeltaTix.Views.Templates.FlyoutMenu;

/// <summary>
/// The flyout row view used for HeaderMenuItem entries, chosen by FlyoutOutTemplateSelector.
/// </summary>
public partial class HeaderMenuItemTemplate : ContentView
{
}
