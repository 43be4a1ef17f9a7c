using CommunityToolkit.Maui.Core;
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class MainPage : ContentPage
{
    private readonly MainPageViewModel _viewModel;

    public MainPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _timer.PeriodInMilliseconds = 60 * 1000;

        _timer.Tick += (s, e) => DownloadIfNeeded();
        DownloadIfNeeded();

        _timer.Start();
    }

    void DownloadIfNeeded()
    {
        var updateDeferred = preferencesService.Get(Preference.UpdatingLiveTimesDeferred, 0);

        if (updateDeferred < DateTime.Now.ToFileTimeUtc())
        {
            _viewModel.LoadLiveTimesCommand.Execute(bannerView.CurrentItem as Banner);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _timer.Stop();
    }

    void vertStack_SizeChanged(object? sender, EventArgs e)
    {
        double dim = vertStack.Width;

        if (dim > 0)
        {
            scrollview.HeightRequest = dim / 1.5;
        }
    }
}
