/*
 * Binds the view model given to the constructor, then reloads its data each time the page appears.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views
{
    public partial class EditMyJourneysPage : ContentPage
    {
        public EditMyJourneysPage(EditMyJourneysViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs on a thread-pool task that is discarded, so the page appears without
            // waiting for it.
            _ = Task.Run(async () => await (BindingContext as BaseViewModel)?.LoadData());
        }
    }
}
