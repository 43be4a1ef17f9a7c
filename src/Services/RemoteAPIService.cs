/*
 * Calls the rail backend through one HttpClient, with a base address taken from WELTATIX_API_URL
 * or a fixed default. Each fetcher builds a path and query and passes it to Request. Request sends
 * a GET when there is no body and a JSON POST otherwise, then deserializes the reply. A
 * non-success status becomes an ApiException, while HttpClient transport errors pass through
 * unchanged, which is what RainbowBoardService's exception filters test for.
 */
using WeltaTix.Models;
using WeltaTix.Models.Data;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace WeltaTix.Services;

/// <summary>
/// Thrown by Request and PostProblemReport for any non-success status. It is neither
/// HttpRequestException nor WebException.
/// </summary>
public class ApiException : Exception
{
    public ApiException(string message) : base(message) { }
}

public class RemoteAPIService
{
    // WELTATIX_API_URL points the app at another server, such as the rail API stand-in.
    static readonly string APILocation = Environment.GetEnvironmentVariable("WELTATIX_API_URL") ?? "https://rail-app.example";

    private readonly HttpClient client;

    public RemoteAPIService(HttpClient client)
    {
        this.client = client;

        // The check stops a second service built over the same client from adding the version
        // header twice.
        if (!client.DefaultRequestHeaders.Contains("X-App-Version"))
        {
            client.DefaultRequestHeaders.Add("X-App-Version", VersionTracking.CurrentVersion);
        }
    }

    #region API Fetchers
    public async Task<StationStatus> GetDepartures(string crs, int offset)
    {
        return await Request<StationStatus>($"/BramevikService.svc/GetPagedDepartureBoard?stationCRScode={crs}&&timeOffset_mins={offset}");
    }

    public async Task<IList<TrainProgressModel>> GetTrainProgress(string trainid)
    {
        return await Request<IList<TrainProgressModel>>("/BramevikService.svc/GetTrainProgress?trainId=" + trainid);
    }

    public async Task<JourneyPlan> GetJourneyPlanner(string originCrs, string destinationCrs, DateTime time, bool isDepartureTime)
    {
        // The flag picks the parameter name, departureTime or arrivalTime. Its value is written as
        // yyyy-MM-dd HH:mm.
        return await Request<JourneyPlan>($"/BramevikService.svc/GetJourneyPlanner?originCrs={originCrs}&destinationCrs={destinationCrs}&{(isDepartureTime ? "departure" : "arrival")}Time={time.ToString("yyyy-MM-dd HH:mm")}");
    }

    public async Task<RainbowBoardService.RainbowBoardWrapper> GetRainbowBoard()
    {
        return await Request<RainbowBoardService.RainbowBoardWrapper>("/BramevikService.svc/GetRainbowBoard");
    }

    public async Task<List<AlertBannerModel>> GetBanners()
    {
        return await Request<List<AlertBannerModel>>("/BramevikService.svc/GetBanners2");
    }

    public async Task<List<UserIncident>> GetIncidents(string userDeviceID, string instanceId, int deviceType)
    {
        // The anonymous object's property names are serialized as written, so their exact spelling
        // and case form the body's field names.
        return await Request<List<UserIncident>>("/BramevikService.svc/GetIncidents", new
        {
            userdeviceid = userDeviceID,
            instanceId = instanceId,
            devicetype = deviceType
        });
    }

    /// <summary>
    /// This posts form-encoded fields to an admin path instead of going through Request. nocontact
    /// is sent as "true" or "false". The method either returns true or throws.
    /// </summary>
    public async Task<bool> PostProblemReport(ProblemReport report)
    {
        var response = await client.PostAsync(APILocation + "/admin/ProblemReport/ReportIssue", new FormUrlEncodedContent([
            new KeyValuePair<string, string>("problem_uid", report.UniqueId),
            new KeyValuePair<string, string>("station", report.Station),
            new KeyValuePair<string, string>("name", report.Name),
            new KeyValuePair<string, string>("email", report.Email),
            new KeyValuePair<string, string>("nocontact", report.RequestedNoContact.ToString().ToLower()),
            new KeyValuePair<string, string>("message", report.Message),
            new KeyValuePair<string, string>("imagedata", report.ImageData)
        ]));

        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException($"Unexpected {response.StatusCode} from remote API");
        }

        return true;
    }

    public async Task<List<Alert>> GetAlerts(string userDeviceID, string instanceId, int deviceType, string appVersion, bool allowIncidents, bool allowReminders, bool allowCalamities)
    {
        return await Request<List<Alert>>("/BramevikService.svc/GetAlerts", new
        {
            userdeviceid = userDeviceID,
            instanceId = instanceId,
            devicetype = deviceType,
            version = appVersion,
            incident_notify = allowIncidents,
            reminder_notify = allowReminders,
            calamity_notify = allowCalamities
        });
    }

    public async Task<bool> SaveAlert(string userDeviceID, string instanceId, int deviceType, Alert alert)
    {
        // The escaped colon in "hh\\:mm" writes a literal separator, so a time of seven thirty
        // goes out as "07:30".
        return await Request<bool>("/BramevikService.svc/SaveAlert", new
        {
            userdeviceid = userDeviceID,
            instanceId = instanceId,
            devicetype = deviceType,
            alertId = alert.Id,
            days = alert.DaysOfWeek,
            startingCRS = alert.StartCRS,
            endingCRS = alert.EndCRS,
            start = alert.StartTime.ToString("hh\\:mm"),
            end = alert.EndTime.ToString("hh\\:mm")
        });
    }
    #endregion

    /// <summary>
    /// The full URL is the base address plus the relative path. The URL appears in the ApiException
    /// message so a failing endpoint can be identified.
    /// </summary>
    private async Task<T> Request<T>(string url, Object? data = null)
    {
        var fullUrl = APILocation + url;

        var response = data == null ? await client.GetAsync(fullUrl) : await client.PostAsync(fullUrl, new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json"));
        if (response.IsSuccessStatusCode)
        {
            var json = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(json);
        }

        throw new ApiException($"Unexpected {response.StatusCode} from remote API: \n {fullUrl}");
    }

    /// <summary>
    /// Deserializes from a packaged app file when a filename is given, otherwise from the content
    /// string.
    /// </summary>
    private async Task<T?> MockRequest<T>(string? filename = null, string? content = null)
    {
        if (filename != null)
        {
            return JsonSerializer.Deserialize<T>(await FileSystem.OpenAppPackageFileAsync(filename));
        }

        return JsonSerializer.Deserialize<T>(content);
    }
}
