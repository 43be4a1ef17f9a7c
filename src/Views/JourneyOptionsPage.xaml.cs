/*
 * Builds the XAML layout, then binds it to the injected view model.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class JourneyOptionsPage : ContentPage
{
    public JourneyOptionsPage(JourneyOptionsViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
    }
}
