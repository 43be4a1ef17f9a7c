/*
 * Loads the saved destinations and the notification alerts for an editing screen, and routes the
 * add, select and delete actions. Add passes a new DestinationModel to GoToPage with the key
 * "DestinationModel", and select passes the tapped item the same way. Delete removes the item
 * through MyJourneysService and then runs LoadData again, which fetches destinations first and
 * then alerts without asking for permission. EnableAlertsCommand reloads the alerts and asks for
 * permission. Each loaded alert is wired so that a change to its days or times is saved straight
 * away.
 */
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using WeltaTix.Models;
using WeltaTix.Services;
using WeltaTix.Views;

namespace WeltaTix.ViewModels
{
    public class EditMyJourneysViewModel : BaseViewModel
    {
        private readonly MyJourneysService myJourneysService;
        private readonly NotificationsService notificationsService;
        private List<DestinationModel> myJourneys;
        private List<Alert> alerts;
        private bool hasNotificationPermission;
        private bool isLoadingAlerts;

        public List<DestinationModel> MyJourneys { get => myJourneys; set => SetProperty(ref myJourneys, value); }
        public List<Alert> Alerts { get => alerts; set => SetProperty(ref alerts, value); }
        public bool HasNotificationPermission { get => hasNotificationPermission; set => SetProperty(ref hasNotificationPermission, value); }
        public bool IsLoadingAlerts { get => isLoadingAlerts; set => SetProperty(ref isLoadingAlerts, value); }

        public ICommand AddMyJourneysCommand { get; }
        public ICommand JourneySelectedCommand { get; }
        public ICommand DeleteItemCommand { get; }
        public ICommand EnableAlertsCommand { get; }

        public EditMyJourneysViewModel(MyJourneysService myJourneysService, NotificationsService notificationsService)
        {
            this.myJourneysService = myJourneysService;
            this.notificationsService = notificationsService;

            // A DestinationModel with no fields set goes to the same item page that existing items
            // use.
            AddMyJourneysCommand = new Command(async () => await OpenItem(new DestinationModel()));
            JourneySelectedCommand = new Command<DestinationModel>(async item => await OpenItem(item));
            DeleteItemCommand = new Command<DestinationModel>(async item =>
            {
                myJourneysService.RemoveDestination(item);
                // Reloading refreshes both lists, alerts included, after the removal.
                await LoadData();
            });
            // Passing true asks for notification permission while the alerts load.
            EnableAlertsCommand = new Command(async () => await LoadAlerts(true));
        }

        private Task OpenItem(DestinationModel item) =>
            GoToPage(nameof(EditMyJourneyItemPage), new Dictionary<string, object> { { "DestinationModel", item } });

        public override async Task LoadData()
        {
            MyJourneys = await myJourneysService.GetDestinations();
            await LoadAlerts(false);
        }

        private async Task LoadAlerts(bool requestPermission)
        {
            IsLoadingAlerts = true;
            try
            {
                var loaded = await notificationsService.GetNotifications(requestPermission);
                // A day toggled or a time changed on an alert card is saved at once.
                foreach (var alert in loaded)
                {
                    // Only the alerts in the newly loaded list get this handler. SaveAlert is
                    // started without being awaited, so the handler returns at once.
                    alert.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName is nameof(Alert.DaysOfWeek) or nameof(Alert.StartTime) or nameof(Alert.EndTime))
                            _ = SaveAlert(alert);
                    };
                }
                // The property is set only after every alert is wired. If GetNotifications throws,
                // the previous list stays in place.
                Alerts = loaded;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // The permission is read again even when loading failed, so the flag reflects the
                // state after a request was made.
                HasNotificationPermission = await notificationsService.HasPermission();
                IsLoadingAlerts = false;
            }
        }

        /// <summary>
        /// The caller discards this task, so errors are sent to Crashes here rather than being left
        /// unobserved.
        /// </summary>
        private async Task SaveAlert(Alert alert)
        {
            try
            {
                await notificationsService.SaveAlert(alert);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
