/*
 * Builds the shell flyout: a fixed set of menu entries first, then live line and route status rows
 * fetched from RainbowBoardService in the background. Selecting an entry navigates to its page.
 * Selecting a route status row that has incidents opens an alert modal showing the first incident.
 * Changes to FlyoutItems are made inside main-thread callbacks because the collection is bound to
 * the UI.
 */
using System.Collections.ObjectModel;
using System.Net;
using WeltaTix.Models;
using WeltaTix.Services;
using CommunityToolkit.Mvvm.DependencyInjection;
using WeltaTix.Helpers;

namespace WeltaTix.ViewModels;

public class AppShellViewModel : BaseViewModel
{
    FlyoutItemModel selectedFlyoutItem;
    private readonly RainbowBoardService rainbowBoardService;
    public ObservableCollection<FlyoutItemModel> FlyoutItems { get; private set; }

    public FlyoutItemModel SelectedFlyoutItem
    {
        get
        {
            return selectedFlyoutItem;
        }
        set
        {
            if (selectedFlyoutItem != value)
            {
                SetProperty(ref selectedFlyoutItem, value);
                // OnFlyoutMenuSelected sets this property back to null, which re-enters this
                // setter. That null call returns at once, so the selection is cleared and the same
                // row can be tapped again.
                OnFlyoutMenuSelected(value);
            }
        }
    }
    public AppShellViewModel(RainbowBoardService rainbowBoardService)
    {
        FlyoutItems = new ObservableCollection<FlyoutItemModel>();
        this.rainbowBoardService = rainbowBoardService;
    }

    private async void OnFlyoutMenuSelected(FlyoutItemModel menuItem)
    {
        if (menuItem == null)
            return;

        // Set the default to null now, so if something fails, we don't have a weird UI state
        SelectedFlyoutItem = null;
        if(menuItem.FlyoutItemType == FlyoutItemTypes.ServiceStatus)
        {
            // Status rows get a route object as Data in LoadStatus. The alert page reads the
            // banner under the "AlertBannerModel" key in AlertViewModel.ApplyQueryAttributes. Rows
            // with no incidents do nothing.
            var status = menuItem.Data as RainbowBoardStatus;
            if(status.Incidents.Any())
            {
                var modal = Ioc.Default.GetService<Views.AlertPage>();
                modal.Parameters = new Dictionary<string, object>
                {
                    { "AlertBannerModel", rainbowBoardService.RouteIncidentToBanner(status, status.Incidents.First()) }
                };
                await GoToModalPage(modal);
            }
            return;
        }
        // Entries not matched here, such as line headers, cause no navigation.
        switch (menuItem.Text)
        {
            case FlyoutMenuConstants.MyJourneys:
                GoToMainPage();
                break;
            case FlyoutMenuConstants.JourneyPlanner:
                await GoToPage("//JourneyPlannerPage");
                break;
            case FlyoutMenuConstants.HelpAndSupport:
                await GoToPage("//HelpAndSupportPage");
                break;
            case FlyoutMenuConstants.Departures:
                await GoToPage("//StationsPage");
                break;
            case FlyoutMenuConstants.Map:
                await GoToPage("//MapPage");
                break;
        }
    }

    public override async Task LoadData()
    {
        try
        {
            SetBusyStatus(true);
            await base.LoadData();

            // Trigger for faster rendering
            MainThread.BeginInvokeOnMainThread(() =>
            {
                FlyoutItems.Clear();
                FlyoutItems.Add(new FlyoutItemModel
                {
                    Text = FlyoutMenuConstants.MyJourneys,
                    Icon = "\uE1B0",
                    FlyoutItemType = FlyoutItemTypes.MainMenu
                });
                FlyoutItems.Add(new FlyoutItemModel
                {
                    Text = FlyoutMenuConstants.Departures,
                    Icon = "\U0000f239",
                    FlyoutItemType = FlyoutItemTypes.MainMenu
                });
                FlyoutItems.Add(new FlyoutItemModel
                {
                    Text = FlyoutMenuConstants.Map,
                    Icon = "\U0000f279",
                    FlyoutItemType = FlyoutItemTypes.MainMenu
                });
                FlyoutItems.Add(new FlyoutItemModel
                {
                    Text = FlyoutMenuConstants.JourneyPlanner,
                    Icon = "\U0000f0f2",
                    FlyoutItemType = FlyoutItemTypes.MainMenu
                });
                FlyoutItems.Add(new FlyoutItemModel
                {
                    Text = FlyoutMenuConstants.HelpAndSupport,
                    Icon = "\uf059",
                    FlyoutItemType = FlyoutItemTypes.MainMenu
                });
                // Status is fetched on a worker thread, so the fixed menu can show before the
                // network call finishes.
                Task.Run(LoadStatus);
            });
        }
        finally
        {
            OnPropertyChanged(nameof(FlyoutItems));
            SetBusyStatus(false);
        }
    }

    /// <summary>
    /// This is here in order to speed up page load - though the main menu and data load, real-time data
    /// isn't shown
    /// </summary>
    public async void LoadStatus()
    {
        try
        {
            var statuses = await rainbowBoardService.GetLineRouteStatus();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var line in statuses)
                {
                    // Line headers are matched by name, so repeated loads add each header only
                    // once.
                    if (!FlyoutItems.Any(f => f.Text == line.Name))
                    {
                        FlyoutItems.Add(new FlyoutItemModel
                        {
                            Text = line.Name,
                            BackgroundColor = line.Color,
                            FlyoutItemType = FlyoutItemTypes.Header
                        });
                    }
                    foreach (var route in line.Routes)
                    {
                        var routeName = route.RouteName.Contains("Headbolt") ? "Headbolt Lane via Kirkby" : route.RouteName;

                        // Find the item and replace it: a shown row keeps the values it was bound with
                        var shown = FlyoutItems.FirstOrDefault(f => f.Text == routeName);
                        var fly = new FlyoutItemModel
                        {
                            FlyoutItemType = FlyoutItemTypes.ServiceStatus
                        };
                        fly.Text = routeName;
                        // Status ids outside "0" to "5" fall back to the black indicator.
                        fly.Icon = route.StatusId switch
                        {
                            "0" => ImageConstants.Indicators.Green,
                            "1" => ImageConstants.Indicators.Amber,
                            "2" => ImageConstants.Indicators.Red,
                            "3" => ImageConstants.Indicators.Purple,
                            "4" => ImageConstants.Indicators.Black,
                            "5" => ImageConstants.Indicators.Purple,
                            _ => ImageConstants.Indicators.Black
                        };
                        fly.SubText = route.StatusName;
                        fly.ShowExclamation = route.Incidents.Any();
                        fly.Data = route;
                        if (shown == null)
                        {
                            FlyoutItems.Add(fly);
                        }
                        else
                        {
                            FlyoutItems[FlyoutItems.IndexOf(shown)] = fly;
                        }
                    }
                }
            });
        }
        catch (HttpRequestException) { }
        catch (WebException) { }
        catch (Java.Net.SocketException) { }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }
}
