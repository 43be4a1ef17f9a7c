/*
 * Loads this page's XAML, then uses the supplied view model as its binding context.
 */
using WeltaTix.ViewModels.Intro;

namespace WeltaTix.Views.Intro;

public partial class Welcome3Page : ContentPage
{
    public Welcome3Page(Welcome3ViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
