/*
 * Fetches the route status board and promo banners through the shared memory cache and reshapes
 * them for display. GetRainbowBoardStatuses feeds both GetLineRouteStatus, which groups routes
 * into two lines, and GetAlertBanners, which builds banners through RouteIncidentToBanner.
 * GetAlertBanners merges user incidents first, then route incidents, then promos, and only a board
 * failure stops it.
 */
using WeltaTix.Helpers;
using WeltaTix.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Caching.Memory;
using System.Net;

namespace WeltaTix.Services;

public class RainbowBoardService
{
    private readonly RemoteAPIService remoteAPIService;
    private readonly IMemoryCache memoryCache;
    private readonly NotificationsService notificationsService;

    /// <summary>
    /// Maps each board route id to a line key. GetLineRouteStatus indexes it directly, so a route
    /// id outside 400–407 makes that call throw KeyNotFoundException.
    /// </summary>
    readonly Dictionary<string, string> routeToLine = new()
    {
        {"400", "N" },
        {"401", "N" },
        {"402", "N" },
        {"403", "N" },
        {"404", "W" },
        {"405", "W" },
        {"406", "W" },
        {"407", "W" },
    };

    public RainbowBoardService(RemoteAPIService remoteAPIService, IMemoryCache memoryCache, NotificationsService notificationsService)
    {
        this.remoteAPIService = remoteAPIService;
        this.memoryCache = memoryCache;
        this.notificationsService = notificationsService;
    }

    public async Task<List<RainbowBoardStatus>> GetRainbowBoardStatuses()
    {
        return await memoryCache.GetOrCreateAsync(
                key: "rainbow",
                factory: async e =>
                {
                    try
                    {
                        var rainbowBoard = await remoteAPIService.GetRainbowBoard();
                        // The expiration slides, so each read within two minutes extends the
                        // entry, and the board is fetched again only after two minutes with no
                        // reads.
                        e.SetSlidingExpiration(TimeSpan.FromMinutes(2));
                        return rainbowBoard.Routes;
                    }
                    catch (Exception ex) when (ex is HttpRequestException or WebException)
                    {
                        // If there's a network error, cache them for a shorter period time to fail faster
                        e.SetSlidingExpiration(TimeSpan.FromSeconds(10));
                        throw;
                    }
                });
    }

    public async Task<List<LineModelWithStatus>> GetLineRouteStatus()
    {
        var rainbowBoard = await GetRainbowBoardStatuses();

        // Key "W" becomes WIRRAL and any other key becomes NORTHERN. Routes 401, 405 and 403 give
        // NORTHERN holding 401 and 403, then WIRRAL holding 405, in the order keys first appear.
        return rainbowBoard
        .GroupBy(r => routeToLine[r.RouteId])
        .Select(g => new LineModelWithStatus
        {
            Name = g.Key == "W" ? "WIRRAL" : "NORTHERN",
            Color = g.Key == "W" ? ColorConstants.ToColor(ColorConstants.LineColor.WIRRAL)
            : ColorConstants.ToColor(ColorConstants.LineColor.NORTHERN),
            Routes = g.ToList()
        })
        .ToList();
    }

    public async Task<List<AlertBannerModel>> GetAlertBanners()
    {
        // All three fetches start before any await, so they run together. Only the board is
        // awaited outside a try, so its failure ends this method.
        var rainbowBoardTask = GetRainbowBoardStatuses();
        var promosTask = GetPromoBanners();
        var incidentsTask = notificationsService.GetIncidents();

        var rainbowBoardStatuses = await rainbowBoardTask;

        // Routes are sorted by numeric StatusId, highest first, so DistinctBy keeps the banner
        // from the most severe route when one incident RemoteId sits on several routes. Status 1
        // and status 3 sharing an incident give one Major-coloured banner. A non-numeric StatusId
        // makes int.Parse throw.
        List<AlertBannerModel> banners = [.. rainbowBoardStatuses
        .OrderByDescending(i => int.Parse(i.StatusId))
        .Select(r => r.Incidents.Select(i => RouteIncidentToBanner(r, i)))
        .SelectMany(i => i)
        .DistinctBy(b => b.RemoteId)];

        try
        {
            var promos = await promosTask;
            banners.AddRange(promos.Where(b => !string.IsNullOrEmpty(b.Image) && !string.IsNullOrEmpty(b.Background)));
        }
        catch (Exception ex)
        {
            // Network errors are dropped silently. Anything else, including ApiException from a
            // non-success status, is sent to App Center first, and the banner list is still
            // returned.
            if (ex is not HttpRequestException and not WebException)
            {
                Crashes.TrackError(ex);
            }
        }

        try
        {
            var incidents = await incidentsTask;
            // Inserting at index 0 puts user incidents ahead of every other banner. A 50-character
            // description gives a title of "Alert: " plus its first 35 characters.
            banners.InsertRange(0, incidents.Select(
                i => new AlertBannerModel()
                {
                    Title = "Alert: " + (i.Description.Length > 35 ? i.Description[..35] : i.Description),
                    Description = i.Description,
                    Icon = "alert",
                    BackgroundColor = ColorConstants.AlertBanners.Major
                }));
        }
        catch (Exception ex)
        {
            if (ex is not HttpRequestException and not WebException)
            {
                Crashes.TrackError(ex);
            }
        }

        return banners;
    }

    public async Task<List<AlertBannerModel>> GetPromoBanners()
    {
        return await memoryCache.GetOrCreateAsync(
                key: "banners",
                factory: async e =>
                {
                    try
                    {
                        var banners = await remoteAPIService.GetBanners();
                        e.SetSlidingExpiration(TimeSpan.FromMinutes(10));
                        return banners;
                    }
                    catch (Exception ex) when (ex is HttpRequestException or WebException)
                    {
                        // If there's a network error, cache them for a shorter period time to fail faster
                        e.SetSlidingExpiration(TimeSpan.FromSeconds(10));
                        throw;
                    }
                });
    }

    /// <summary>
    /// Colour and icon depend on the route status, not the incident. Status "6" gets the
    /// engineering colour but the alert icon, and any other unlisted status falls back to Minor and
    /// alert.
    /// </summary>
    public AlertBannerModel RouteIncidentToBanner(RainbowBoardStatus route, RouteIncident incident)
    {
        return new AlertBannerModel
        {
            Title = incident.Summary,
            RemoteId = incident.RemoteId,
            Description = incident.Description,
            BackgroundColor = route.StatusId switch
            {
                "0" => ColorConstants.AlertBanners.Good,
                "1" => ColorConstants.AlertBanners.Minor,
                "2" or "3" or "4" => ColorConstants.AlertBanners.Major,
                "5" or "6" => ColorConstants.AlertBanners.Engineering,
                _ => ColorConstants.AlertBanners.Minor,
            },
            Icon = route.StatusId switch
            {
                "0" => "good",
                "5" => "engineering",
                _ => "alert",
            }
        };
    }

    public class RainbowBoardWrapper
    {
        public List<RainbowBoardStatus> Routes { get; set; }
    }
}
