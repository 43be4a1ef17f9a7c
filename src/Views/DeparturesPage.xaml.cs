/*
 * Binds the departures page to its injected view model, calls AppShell.StoreCurrentRoute, and
 * hooks the view model's loading callbacks so the list slides out before Earlier or Later loads
 * and slides back in afterwards. Data loads each time the page appears.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class DeparturesPage : ContentPage
{
    public DeparturesPage(DeparturesViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;

        AppShell.StoreCurrentRoute();

        SlideOnEarlierAndLater(viewModel, departuresList);
    }

    /// <summary>
    /// Slides the departures list out and back in from the side that fits Earlier or Later, for
    /// every page that shows a station's departures.
    /// </summary>
    internal static void SlideOnEarlierAndLater(DeparturesViewModel viewModel, View departuresList)
    {
        // Later moves the list left by one window width, and its finished handler then starts it
        // at the right edge. With a width of 400, the list goes out to -400, is reset to 400, then
        // slides to 0.
        viewModel.OnBeforeLoadingLater = async () =>
        {
            await departuresList.TranslateTo(-App.Window.Width, 0, 250);
        };

        viewModel.OnBeforeLoadingEarlier = async () =>
        {
            await departuresList.TranslateTo(App.Window.Width, 0, 250);
        };

        viewModel.OnFinishedLoadingLater = async () =>
        {
            departuresList.TranslationX = App.Window.Width;

            await departuresList.TranslateTo(0, 0, 500);
        };

        viewModel.OnFinishedLoadingEarlier = async () =>
        {
            departuresList.TranslationX = -App.Window.Width;

            await departuresList.TranslateTo(0, 0, 500);
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Loads data on every appearance, not only when the page is first constructed.
        await (BindingContext as BaseViewModel)?.LoadData();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
