using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using WeltaTix.Extensions;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace WeltaTix.Services
{
    public class NotificationsService
    {
        private readonly RemoteAPIService remoteAPIService;
        private readonly StationsService stationsService;
        private readonly MyJourneysService myJourneysService;

        string notificationToken = null;
        string instanceId = null;

        public NotificationsService(RemoteAPIService remoteAPIService,
            StationsService stationsService,
            MyJourneysService myJourneysService)
        {
            this.remoteAPIService = remoteAPIService;
            this.stationsService = stationsService;
            this.myJourneysService = myJourneysService;
        }

        private int DeviceType()
        {
            return 1;
        }

        public async Task<bool> HasPermission()
        {
            return await Permissions.CheckStatusAsync<Notification>() == PermissionStatus.Granted;
        }

        async Task<string> RegisterForRemoteNotifications()
        {
            var status = await Permissions.RequestAsync<Notification>();
            if (status == PermissionStatus.Granted)
            {
                try
                {
                    await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
                    return await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
                }
                catch (Exception e)
                {
                    throw new ErrorRegisteringException("General error trying to request token", e);
                }
            }
            else
            {
                throw new ErrorRegisteringException();
            }
        }

        async Task<string> GetDeviceId()
        {
            string deviceId = Preferences.Default.Get<string>("device_id", null);
            if (deviceId == null)
            {
                deviceId = Guid.NewGuid().ToString();
                Preferences.Default.Set("device_id", deviceId);
            }
            return deviceId;
        }

        public async Task<List<Alert>> GetNotifications(bool requestPermission)
        {
            if (!requestPermission && !await HasPermission())
            {
                return new List<Alert>();
            }

            var alerts = await GetRemoteNotifications();

            List<DestinationModel> destinations = await myJourneysService.GetDestinations();
            DestinationModel home = destinations.Where(d => d.Type == DestinationType.Home).FirstOrDefault();
            DestinationModel work = destinations.Where(d => d.Type == DestinationType.Work || d.Type == DestinationType.School).FirstOrDefault();

            if (home == null || work == null)
            {
                return alerts;
            }

            notificationToken = await RegisterForRemoteNotifications();
            instanceId = await GetDeviceId();

            List<Task> saveTasks = new List<Task>();
            if (!alerts.Where(a => a.StartDestination?.Crs == home.Crs && a.EndDestination?.Crs == work.Crs).Any())
            {
                Alert homeToWorkAlert = new WeltaTix.Models.Alert
                {
                    StartCRS = home.Crs,
                    StartDestination = home,
                    StartStation = home.Station,
                    EndCRS = work.Crs,
                    EndDestination = work,
                    EndStation = work.Station,
                    DaysOfWeek = AlertDays.Weekdays,
                    StartTime = TimeSpan.FromHours(7),
                    EndTime = TimeSpan.FromHours(9)
                };
                saveTasks.Add(remoteAPIService.SaveAlert(notificationToken, instanceId, DeviceType(), homeToWorkAlert));
            }
            if (!alerts.Where(a => a.StartDestination?.Crs == work.Crs && a.EndDestination?.Crs == home.Crs).Any())
            {
                Alert workToHomeAlert = new WeltaTix.Models.Alert
                {
                    StartCRS = work.Crs,
                    StartDestination = work,
                    StartStation = work.Station,
                    EndCRS = home.Crs,
                    EndDestination = home,
                    EndStation = home.Station,
                    DaysOfWeek = AlertDays.Weekdays,
                    StartTime = TimeSpan.FromHours(16),
                    EndTime = TimeSpan.FromHours(18)
                };
                saveTasks.Add(remoteAPIService.SaveAlert(notificationToken, instanceId, DeviceType(), workToHomeAlert));
            }

            if (saveTasks.Any())
            {
                await Task.WhenAll(saveTasks);
                alerts = await GetRemoteNotifications();
            }

            return alerts;
        }

        public async Task SaveAlert(Alert alert)
        {
            await remoteAPIService.SaveAlert(notificationToken, instanceId, DeviceType(), alert);
        }

        async Task<List<Alert>> GetRemoteNotifications()
        {
            notificationToken = await RegisterForRemoteNotifications();
            instanceId = await GetDeviceId();
            string currentVersion = VersionTracking.CurrentVersion; //current version
            var alerts = await remoteAPIService.GetAlerts(notificationToken, instanceId, DeviceType(), currentVersion, true, true, true);

            List<DestinationModel> destinations = await myJourneysService.GetDestinations();
            foreach (Alert alert in alerts)
            {
                alert.StartStation = await stationsService.GetStationByCrs(alert.StartCRS);
                alert.EndStation = await stationsService.GetStationByCrs(alert.EndCRS);
                alert.StartDestination = destinations.Where(d => d.Crs == alert.StartCRS).FirstOrDefault() ?? new DestinationModel
                {
                    Type = DestinationType.Other,
                    Name = ""
                };
                alert.EndDestination = destinations.Where(d => d.Crs == alert.EndCRS).FirstOrDefault() ?? new DestinationModel
                {
                    Type = DestinationType.Other,
                    Name = ""
                };
            }

            return alerts;
        }
        
        public async Task<List<UserIncident>> GetIncidents()
        {
            if (!await HasPermission())
            {
                return new List<UserIncident>();
            }

            string notificationToken = await RegisterForRemoteNotifications();
            string instanceId = await GetDeviceId();
            return await remoteAPIService.GetIncidents(notificationToken, instanceId, DeviceType());
        }
    }

    public class Notification : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
    {
#if ANDROID
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            (Android.Manifest.Permission.PostNotifications, true)
        }.ToArray();
#endif
    }

    public class ErrorRegisteringException : Exception
    {
        public ErrorRegisteringException(string message, Exception innerException) : base(message, innerException) {}
        public ErrorRegisteringException(string message) : base(message) { }
        public ErrorRegisteringException() { }
    }

    public class RegistrationDeniedException : ErrorRegisteringException
    {
        public RegistrationDeniedException() { }
        public RegistrationDeniedException(string message) : base(message) { }
        public RegistrationDeniedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
