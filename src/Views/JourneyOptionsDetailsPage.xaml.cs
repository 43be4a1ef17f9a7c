/*
 * Builds the XAML layout, then makes the injected view model its binding context.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class JourneyOptionsDetailsPage : ContentPage
{
    public JourneyOptionsDetailsPage(JourneyOptionsDetailsViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
    }
}
