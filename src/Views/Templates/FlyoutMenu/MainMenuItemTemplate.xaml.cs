/*
 * Code-behind whose constructor builds this ContentView's visual tree from its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace WeltaTix.Views.Templates.FlyoutMenu;

public partial class MainMenuItemTemplate : ContentView
{
	public MainMenuItemTemplate()
	{
		InitializeComponent();
	}
}
