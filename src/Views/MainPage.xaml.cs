/*
 * Reloads live times when the page appears and then once a minute while it is visible, unless a
 * stored file time defers the reload. The timer is started in OnAppearing and stopped in
 * OnDisappearing.
 */
using WeltaTix.Models;
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class MainPage : ContentPage
{
    private readonly MainPageViewModel _viewModel;
    private readonly IPreferences preferencesService;
    private readonly IDispatcherTimer _timer;

    public MainPage(MainPageViewModel viewModel, IPreferences preferencesService)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        this.preferencesService = preferencesService;
        _timer = Dispatcher.CreateTimer();
        _timer.Tick += (s, e) => DownloadIfNeeded();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _timer.Interval = TimeSpan.FromMinutes(1);

        DownloadIfNeeded();

        _timer.Start();
    }

    void DownloadIfNeeded()
    {
        var updateDeferred = preferencesService.Get(Preference.UpdatingLiveTimesDeferred, 0L);

        // The default 0 is earlier than any current file time, so with no stored deferral the
        // reload always runs.
        if (updateDeferred < DateTime.Now.ToFileTimeUtc())
        {
            // Passes the banner's current item, or null when it is not an AlertBannerModel.
            _viewModel.LoadLiveTimesCommand.Execute(bannerView.CurrentItem as AlertBannerModel);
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

        // Skips a zero width before layout, so the banner never gets a zero height.
        if (dim > 0)
        {
            // A 300-wide stack gives a 200-high banner.
            bannerView.HeightRequest = dim / 1.5;
        }
    }
}

/// <summary>
/// Preference keys. UpdatingLiveTimesDeferred holds a file time (UTC) before which the live times
/// are not reloaded.
/// </summary>
public static class Preference
{
    public const string UpdatingLiveTimesDeferred = "updating_live_times_deferred";
}
