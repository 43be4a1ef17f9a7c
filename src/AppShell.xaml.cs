/*
 * Hosts the app's navigation shell. It registers named routes for pages reached with GoToAsync and
 * binds the injected view model. On appearing it loads the view model's data, reopens the route
 * that StoreCurrentRoute saved under "LastRoute" in Preferences, and pushes the first intro page
 * if the user has not seen it yet. The view model reloads its data on each window resume. Opening
 * the flyout reloads its status, and picking a flyout item closes it.
 */
using WeltaTix.Views;
using WeltaTix.ViewModels;
using System;
using WeltaTix.Views.Intro;
using Microsoft.Maui.Animations;
using static Microsoft.Maui.Devices.DeviceDisplay;
using Microsoft.AppCenter.Crashes;
using WeltaTix.Services;
using WeltaTix.Session;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace WeltaTix;

public partial class AppShell : Shell
{
    public AppShell(AppShellViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;

        // Registering these names lets pages outside the shell's visual hierarchy be opened with
        // GoToAsync using just the page name.
        Routing.RegisterRoute(nameof(Welcome1Page), typeof(Welcome1Page));
        Routing.RegisterRoute(nameof(Welcome2Page), typeof(Welcome2Page));
        Routing.RegisterRoute(nameof(Welcome3Page), typeof(Welcome3Page));

        Routing.RegisterRoute(nameof(AlertPage), typeof(AlertPage));
        Routing.RegisterRoute(nameof(EditMyJourneysPage), typeof(EditMyJourneysPage));

        Routing.RegisterRoute(nameof(EditMyJourneyItemPage), typeof(EditMyJourneyItemPage));
        Routing.RegisterRoute(nameof(MapPage), typeof(MapPage));
        Routing.RegisterRoute(nameof(DeparturesPage), typeof(DeparturesPage));
        Routing.RegisterRoute(nameof(TrainProgressPage), typeof(TrainProgressPage));
        Routing.RegisterRoute(nameof(JourneyOptionsPage), typeof(JourneyOptionsPage));
        Routing.RegisterRoute(nameof(JourneyOptionsDetailsPage), typeof(JourneyOptionsDetailsPage));
        Routing.RegisterRoute(nameof(ReportAProblemPage), typeof(ReportAProblemPage));

        PropertyChanged += AppShell_PropertyChanged;
    }

    private void AppShell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the opening of the flyout triggers a reload, so the status is fresh when the menu
        // becomes visible; closing it does nothing.
        if (e.PropertyName == "FlyoutIsPresented" && FlyoutIsPresented)
        {
            // Relies on the binding context set in the constructor still being an
            // AppShellViewModel.
            var vm = BindingContext as AppShellViewModel;
            vm.LoadStatus();
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var vm = BindingContext as BaseViewModel;
        vm.LoadData();
        // Removing the handler before adding it keeps one subscription when OnAppearing runs
        // again, so a resume calls LoadData once.
        App.Window.Resumed -= Window_Resumed;
        App.Window.Resumed += Window_Resumed;

        var lastRoute = Preferences.Get("LastRoute", string.Empty);
        if (!string.IsNullOrEmpty(lastRoute))
        {
            // A failed restore is only reported to App Center, and startup carries on to the intro
            // check.
            try
            {
                await Shell.Current.GoToAsync(lastRoute);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        // Shown before the window has its handler, when route pages cannot be made yet.
        if (!SessionHelper.HasUserSeenTheIntro())
            await Navigation.PushAsync(Ioc.Default.GetService<Welcome1Page>());
    }


    /// <summary>
    /// Saves the current shell item's route with "IMPL_" turned into "//", so "IMPL_home" is stored
    /// as "//home". A null or empty route leaves the last saved value unchanged.
    /// </summary>
    public static void StoreCurrentRoute()
    {
        var route = Shell.Current?.CurrentItem?.Route;
        if (!string.IsNullOrEmpty(route))
            Preferences.Set("LastRoute", route.Replace("IMPL_", "//"));
    }

    private async void Window_Resumed(object sender, EventArgs e)
    {
        var vm = BindingContext as BaseViewModel;
        vm.LoadData();
    }

    void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The view model clears the selection again, which raises this event with nothing selected.
        if (e.CurrentSelection.Count > 0)
            Shell.Current.FlyoutIsPresented = false;
    }
}
