/*
 * Answers station queries from a bundled SQLite database and merges live departure and
 * train-progress data from RemoteAPIService into station and departure models. The database is
 * copied out of the app package on first use through a lazy connection. Station lookups by CRS
 * code are cached in a concurrent dictionary, which PopulateDepartures, PopulateCalling and
 * GetRecentStations all read through GetStationByCrs. Live departures are cached per station,
 * offset and clock minute, and the three most recent station selections are kept in Preferences.
 */
using Microsoft.Extensions.Caching.Memory;
using SQLite;
using System.Collections.Concurrent;
using WeltaTix.Models;
using WeltaTix.Extensions;
using WeltaTix.Models.Data;
using WeltaTix.Helpers;

namespace WeltaTix.Services;

public class StationsService
{
    private readonly RemoteAPIService remoteAPIService;
    private readonly IMemoryCache memoryCache;
    private readonly ConcurrentDictionary<string, Station> stationsByCrs = new ConcurrentDictionary<string, Station>();

    /// <summary>
    /// Evaluated on first access to connection.Value: it copies the packaged database file over
    /// DatabasePath and opens it, blocking on the file open. Later calls reuse the same connection.
    /// </summary>
    private Lazy<SQLiteAsyncConnection> connection = new Lazy<SQLiteAsyncConnection>(
        () =>
        {
            string databasePath = StorageConstants.DatabasePath;

            var stationDataTask = FileSystem.OpenAppPackageFileAsync(StorageConstants.DatabaseFilename ?? "");
            using var stationData = stationDataTask.Result;
            using (var memoryStream = new MemoryStream())
            {
                stationData.CopyTo(memoryStream);
                File.WriteAllBytes(databasePath, memoryStream.ToArray());
                return new SQLiteAsyncConnection(databasePath, StorageConstants.Flags, storeDateTimeAsTicks: true);
            }
        });

    public StationsService(RemoteAPIService remoteAPIService, IMemoryCache memoryCache)
    {
        this.remoteAPIService = remoteAPIService;
        this.memoryCache = memoryCache;
    }

    public async Task<List<Station>> GetStations(bool onlyBramevik)
    {
        // When onlyBramevik is false the condition is true for every row, so all stations come
        // back, sorted by name.
        var query = connection.Value.Table<Station>().Where(s => !onlyBramevik || s.IsBramevik).OrderBy(s => s.Name);
        return await query.ToListAsync();
    }

    public async Task<List<Station>> SearchStations(string query)
    {
        var searchQuery = connection.Value.Table<Station>().Where(s => s.IsBramevik && s.Name.ToLower().Contains(query.ToLower()));
        var stations = await searchQuery.ToListAsync();

        // Orders matches by where the query first appears in the name, ignoring case, so a name
        // that starts with the query comes before one that contains it further in.
        var orderedStations = stations.OrderBy(s => s.Name.IndexOf(query, StringComparison.InvariantCultureIgnoreCase));
        return orderedStations.ToList();
    }

    public async Task<Station> GetStationByCrs(string crs)
    {
        if (!stationsByCrs.ContainsKey(crs))
        {
            var query = connection.Value.Table<Station>().Where(s => s.CrsCode == crs);
            var results = await query.ToListAsync();
            var station = results.FirstOrDefault();
            // The cached value is whatever FirstOrDefault returned, including null when no row has
            // this code. A concurrent lookup of the same code just stores the same result.
            stationsByCrs.AddOrUpdate(crs, k => station, (k, existing) => station);
        }

        return stationsByCrs[crs];
    }

    public async Task<List<Station>> GetNearestStations(double lat, double lon, int count, bool onlyBramevik)
    {
        // The SQL ranks rows by the sum of their latitude and longitude differences, which only
        // roughly follows distance, so it fetches three extra rows. These are re-sorted by real
        // distance in kilometres and cut to count: for count 5, eight rows are read and the
        // nearest five kept.
        var stations = await connection.Value.QueryAsync<Station>("SELECT * from Station WHERE ? = 0 or IsBramevik = 1 ORDER BY abs(Lat - (?)) + abs(lon - (?)) LIMIT ?", onlyBramevik, lat, lon, count + 3);

        var loc = new Microsoft.Maui.Devices.Sensors.Location(lat, lon);
        var orderedStations = stations.OrderBy(s => Microsoft.Maui.Devices.Sensors.Location.CalculateDistance(loc, new Microsoft.Maui.Devices.Sensors.Location(s.Lat, s.Lon), Microsoft.Maui.Devices.Sensors.DistanceUnits.Kilometers)).Take(count).ToList();

        return orderedStations;
    }

    public async Task<StationStatus> GetStationStatus(string crs, int offset)
    {
        // The key holds the current minute of the local clock, so a new minute always misses the
        // cache and fetches again; the one-minute expiry removes the older entries.
        return await memoryCache.GetOrCreateAsync($"{crs}:{offset}:{DateTime.Now:yyyy-MM-dd HH:mm}", async e =>
        {
            // Presenting data is pointless if it's more than 1 minute old so
            // set an expiration and it will refresh the memory cache if data is older
            e.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1);

            // Call the remote API to get the latest status
            return await remoteAPIService.GetDepartures(crs, offset);
        });
    }

    public async Task PopulateDepartures(Station station, StationStatus status)
    {
        // Resetting to MinValue marks the departures as not yet updated while the lookups run. The
        // time from the status is set only at the end.
        station.DeparturesUpdated = DateTime.MinValue;
        foreach (var dep in status.Departures)
        {
            var destinationStation = await GetStationByCrs(dep.DestinationCRS);
            var originStation = await GetStationByCrs(dep.OriginCRS);
            dep.Name = destinationStation.Name;

            // Lines is a string, so these intersections work on its characters. The first
            // character shared by this station, the destination and the origin becomes the line
            // code: "AB", "B" and "BC" give "B". With no shared character, FirstOrDefault gives
            // the default char.
            var lineCodes = station.Lines.Intersect(destinationStation.Lines).Intersect(originStation.Lines);
            dep.Line = lineCodes.FirstOrDefault().ToString();

            // Anything that is not dead on time must be delayed
            if (dep.ActualDeparture != "On time")
            {
                // IsDelayed is only ever set to true here, never reset.
                dep.IsDelayed = true;
            }
        }

        station.IsClosed = status.IsClosed;
        station.BannerImage = status.BannerImage;
        station.BannerUrl = status.BannerUrl;

        station.LiveDepartures.Clear();
        station.LiveDepartures.AddRange(status.Departures);
        station.DeparturesUpdated = status.Updated;
    }

    public async Task PopulateCalling(DepartureModel departureModel)
    {
        var stops = await remoteAPIService.GetTrainProgress(departureModel.ServiceId);

        // These start at today's midnight and carry the latest time seen, so a time earlier than
        // the previous one is taken as the next day. After 23:50, a stop at 00:05 becomes 00:05
        // tomorrow.
        var previousScheduledDeparture = DateTime.Now.Date;
        var previousActualDeparture = DateTime.Now.Date;
        var previousStopTime = DateTime.Now.Date;

        foreach (var stop in stops)
        {
            var station = await GetStationByCrs(stop.StationCrs);
            stop.Name = station.Name;
            stop.Description = station.Description;
            stop.OnWirral = station.OnWirral;

            if (stop.HeadingCrs != departureModel.DestinationCRS)
            {
                var headingStation = await GetStationByCrs(stop.HeadingCrs);
                departureModel.Via = headingStation.Name;
            }

            stop.ConnectingLines = station.Lines.Replace(departureModel.Line, "");

            var scheduledTime = previousScheduledDeparture.Date + DateTime.Parse(stop.ScheduledDeparture).TimeOfDay;
            if (scheduledTime < previousScheduledDeparture) scheduledTime = scheduledTime.AddDays(1);

            previousScheduledDeparture = scheduledTime;

            DateTime? actualTime = null;
            if (stop.ActualDeparture != null && stop.ActualDeparture.Contains(':'))
            {
                actualTime = previousActualDeparture.Date + DateTime.Parse(stop.ActualDeparture).TimeOfDay;
                if (actualTime < previousActualDeparture) actualTime = actualTime.Value.AddDays(1);

                previousActualDeparture = actualTime.Value;
            }


            // A cancelled stop takes the time of the stop before it. Otherwise the actual time is
            // used when it parsed as a clock time, and the scheduled one when it did not.
            stop.StopTime = stop.ActualDeparture == "Cancelled" ? previousStopTime : actualTime ?? scheduledTime;
            previousStopTime = stop.StopTime;
        }

        // First and Last throw on an empty sequence, so the progress list must hold at least one
        // stop.
        stops.First().IsStart = true;
        stops.Last().IsEnd = true;

        var processedStops = stops.Cast<ITrainProgressModel>().ToList();

        // See if there are any stops marked as "onWirral"
        if (stops.Any(s => s.OnWirral))
        {
            // There is so add in a tunnel stop
            bool lastOnWirral = stops.First().OnWirral;

            // Records each index where OnWirral differs from the previous stop. Index 0 never
            // qualifies, since the comparison starts from the first stop's own value, so index - 1
            // below is always valid. Flags false, false, true give a tunnel at index 2.
            var tunnelsToInsertAt = new List<int>();
            for (int stopIndex = 0; stopIndex < stops.Count; stopIndex++)
            {
                if (stops[stopIndex].OnWirral != lastOnWirral)
                {
                    tunnelsToInsertAt.Add(stopIndex);
                }

                lastOnWirral = stops[stopIndex].OnWirral;
            }

            for (var index = 0; index < tunnelsToInsertAt.Count; index++)
            {
                // Each earlier insertion shifts later stops right by one, hence the + index. The
                // tunnel's time is the midpoint of the stops on either side.
                processedStops.Insert(tunnelsToInsertAt[index] + index, new TunnelModel
                {
                    Name = "River Mersey",
                    StopTime = new DateTime((processedStops[tunnelsToInsertAt[index] + index - 1].StopTime.Ticks + processedStops[tunnelsToInsertAt[index] + index].StopTime.Ticks) / 2)
                });
            }
        }

        // Each entry's section runs from the midpoint with its predecessor to the midpoint with
        // its successor. The first section starts, and the last ends, at its own stop time. Stops
        // at 10:00 and 10:10 share a boundary at 10:05.
        ITrainProgressModel previousStop = null;
        foreach (var lineStop in processedStops)
        {
            if (previousStop is null)
            {
                lineStop.SectionStart = lineStop.StopTime;
            }
            else
            {
                lineStop.SectionStart = new DateTime((previousStop.StopTime.Ticks + lineStop.StopTime.Ticks) / 2);
                previousStop.SectionEnd = lineStop.SectionStart;
            }
            previousStop = lineStop;
        }

        previousStop.SectionEnd = previousStop.StopTime;
        departureModel.Calling.Clear();
        departureModel.Calling.AddRange(processedStops);
    }

    public async Task<List<Station>> GetRecentStations()
    {
        var crsCodes = Preferences.Default.GetObject<List<string>>("recentStations", new List<string>());
        var stations = new List<Station>();
        foreach (var crs in crsCodes)
        {
            stations.Add(await GetStationByCrs(crs));
        }
        return stations;
    }

    public void SelectedStation(Station selected)
    {
        var recentCrs = Preferences.Default.GetObject<List<string>>("recentStations", new List<string>());
        // Distinct keeps the first occurrence, so reselecting a station moves it to the front: [A,
        // B, C] with B selected becomes [B, A, C]. At most three codes are kept.
        recentCrs.Insert(0, selected.CrsCode);
        Preferences.Default.SetObject<List<string>>("recentStations", recentCrs.Distinct().Take(3).ToList());
    }
}
