/*
 * Code-behind for a MAUI content view whose visual tree is declared in its paired XAML.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Layouts;
using WeltaTix.ViewModels;

namespace WeltaTix.Views.Templates.TrainProgress;

public partial class TrainProgressLineTemplate : ContentView
{
	public TrainProgressLineTemplate()
	{
		// Builds the XAML-declared elements; without this call the view stays empty.
		InitializeComponent();
	}
}
