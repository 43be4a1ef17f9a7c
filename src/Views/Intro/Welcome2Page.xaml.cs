/*
 * Creates the page's controls from XAML, then uses the given view model as their binding source.
 */
using WeltaTix.ViewModels.Intro;

namespace WeltaTix.Views.Intro;

public partial class Welcome2Page : ContentPage
{
    public Welcome2Page(Welcome2ViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
