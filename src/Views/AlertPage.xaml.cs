/*
 * Shows an alert page bound to the given view model, and passes any parameters set on it to that
 * view model when it accepts query attributes.
 */
using CommunityToolkit.Maui.Views;
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class AlertPage : ContentPage, IPopupPage
{
    public AlertPage(AlertViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    public IDictionary<string, object> Parameters
    {
        get => parameters;
        // The getter returns the new dictionary even when the binding context does not accept
        // query attributes.
        set
        {
            parameters = value;
            (BindingContext as IQueryAttributable)?.ApplyQueryAttributes(value);
        }
    }
    private IDictionary<string, object> parameters;
}
