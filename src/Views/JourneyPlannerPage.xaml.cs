/*
 * Binds the planner's view model, reloads its data each time the page appears, and joins picked
 * dates to the times already chosen.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class JourneyPlannerPage : ContentPage
{
    private readonly JourneyPlannerViewModel viewModel;

    public JourneyPlannerPage(JourneyPlannerViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = this.viewModel = viewModel;

        AppShell.StoreCurrentRoute();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await viewModel.LoadData();
    }

    // A picked date keeps the time already chosen.
    private void OutgoingDate_Selected(object sender, DateChangedEventArgs e)
    {
        // date.Date drops any time part first, so a day picked at 09:00 with an OutgoingTime of
        // 14:30 gives that day at 14:30; a null date changes nothing.
        if (e.NewDate is DateTime date)
            viewModel.OutgoingDate = date.Date + viewModel.OutgoingTime;
    }

    private void ReturnDate_Selected(object sender, DateChangedEventArgs e)
    {
        if (e.NewDate is DateTime date)
            viewModel.ReturnDate = date.Date + viewModel.ReturnTime;
    }
}
