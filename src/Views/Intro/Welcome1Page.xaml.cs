/*
 * Builds the page from its XAML, then binds it to the view model passed in.
 */
using WeltaTix.ViewModels.Intro;

namespace WeltaTix.Views.Intro;

public partial class Welcome1Page : ContentPage
{
    public Welcome1Page(Welcome1ViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
