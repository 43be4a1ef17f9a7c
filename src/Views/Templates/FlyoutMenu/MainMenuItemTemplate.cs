namespace WeltaTix.Views.Templates.FlyoutMenu;

/// <summary>
/// The flyout row view used for MenuItem entries, chosen by FlyoutOutTemplateSelector.
/// </summary>
public partial class MainMenuItemTemplate : ContentView
{
}
