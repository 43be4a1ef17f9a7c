/*
 * Reusable content view whose constructor only builds the layout declared in its XAML.
 */
using CommunityToolkit.Maui.Animations;
using CommunityToolkit.Maui.Core;
using WeltaTix.ViewModels;

namespace WeltaTix.Views.Templates;

public partial class DestinationTemplate : ContentView
{
	public DestinationTemplate()
	{
		InitializeComponent();
	}
}
