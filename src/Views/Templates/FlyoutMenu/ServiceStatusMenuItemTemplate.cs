namespace WeltaTix.Views.Templates.FlyoutMenu;

/// <summary>
/// The flyout row view used for ServiceStatusMenuItem entries, chosen by FlyoutOutTemplateSelector.
/// </summary>
public partial class ServiceStatusMenuItemTemplate : ContentView
{
}
