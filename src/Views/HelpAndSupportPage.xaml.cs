/*
 * Sets up the help page, binds the supplied view model, then stores the current route.
 */
namespace WeltaTix.Views;

using WeltaTix.ViewModels;

public partial class HelpAndSupportPage : ContentPage
{
    public HelpAndSupportPage(HelpAndSupportViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
        AppShell.StoreCurrentRoute();
    }
}
