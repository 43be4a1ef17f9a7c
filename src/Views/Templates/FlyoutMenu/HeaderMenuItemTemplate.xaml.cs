/*
 * Code-behind for a ContentView; its constructor loads the XAML-defined layout.
 */
using Microsoft.Maui.Controls;
namespace WeltaTix.Views.Templates.FlyoutMenu;
public partial class HeaderMenuItemTemplate : ContentView
{
	public HeaderMenuItemTemplate()
	{
		InitializeComponent();
	}
}
