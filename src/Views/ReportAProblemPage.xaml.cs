/*
 * Code-behind for a XAML page that takes its view model through the constructor and makes it the
 * page's binding source.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class ReportAProblemPage : ContentPage
{
    /// <summary>
    /// Whoever creates the page must supply the view model.
    /// </summary>
    public ReportAProblemPage(ReportAProblemViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private void BorderlessEditor_Focused(object sender, FocusEventArgs e)
    {

    }

    private void BorderlessEditor_Unfocused(object sender, FocusEventArgs e)
    {

    }
}
