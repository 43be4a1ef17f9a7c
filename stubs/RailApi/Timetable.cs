// Rail API server stand-in: the timetable and status data, and the trains, boards and journeys computed from them.
using System.Globalization;
using System.Text.Json;

namespace RailApi;

public class RouteData { public string Id, Name; public int Every; public DirData Out, Back; }
public class DirData { public string First, Last, Platform; public List<List<JsonElement>> Stops; }
public class DelayData { public string Route, Dir, From, To, AtCrs; public int Minutes; public bool Cancel; }
public class SwitchOffData { public List<string> Routes; public string From, To, Message; }
public class TimetableData { public string Operator; public int MinimumChangeMinutes; public List<RouteData> Routes; public List<DelayData> Delays; public List<SwitchOffData> SwitchOffs; }
public class IncidentData { public string RemoteId, Type, Summary, Description; public int MinutesAgo; }
public class RouteStatusData { public string RouteId; public int StatusId; public List<IncidentData> Incidents = []; }
public class ClosureData { public string Crs, BannerImage, BannerUrl; }
public class StatusData { public List<RouteStatusData> Routes = []; public List<ClosureData> Closures = []; public List<DelayData> Delays = []; }

public record Stop(string Crs, int Minutes, string Platform);

/// <summary>One run of a route in one direction ("Out" = as listed first, "Back"), starting at Start.</summary>
public class Train(RouteData route, string dir, DateTime start, List<Stop> stops, StatusData status, IEnumerable<DelayData> delays)
{
    public RouteData Route => route;
    public string Dir => dir;
    public DateTime Start => start;
    public List<Stop> Stops => stops;
    public string Id => $"{route.Id}-{dir}-{start:yyyyMMddHHmm}";
    public string Terminus => stops[^1].Crs;
    readonly List<DelayData> applying = delays.Where(d => d.Route == route.Id && d.Dir == dir
        && Clock(d.From) <= start.TimeOfDay && start.TimeOfDay <= Clock(d.To)).ToList();
    public bool Cancelled => applying.Any(d => d.Cancel);
    public int Index(string crs) => stops.FindIndex(s => s.Crs == crs);
    public bool Calls(int i) => !Cancelled && !status.Closures.Any(c => c.Crs == stops[i].Crs);
    public DateTime Sched(int i) => start.AddMinutes(stops[i].Minutes);
    public DateTime Actual(int i) => Sched(i).AddMinutes(applying.Where(d => !d.Cancel && Index(d.AtCrs) <= i).Sum(d => d.Minutes));
    public string ActualText(int i) => !Calls(i) ? "Cancelled" : Actual(i) == Sched(i) ? "On time" : Actual(i).ToString("HH:mm");
    public static TimeSpan Clock(string hhmm) => TimeSpan.ParseExact(hhmm, @"hh\:mm", CultureInfo.InvariantCulture);
}

public class Network
{
    public TimetableData Data { get; }
    public Dictionary<string, (string Name, double Lat, double Lon)> Stations { get; }
    public StatusData Status { get; }

    public Network(TimetableData data, Dictionary<string, (string, double, double)> stations, StatusData status)
    {
        Data = data; Stations = stations; Status = status;
    }

    static List<Stop> StopsOf(DirData d) => d.Stops.Select(s => new Stop(s[0].GetString(), s[1].GetInt32(),
        s.Count > 2 ? s[2].GetString() : d.Platform)).ToList();

    /// <summary>Every train that starts on the days from firstDay to lastDay.</summary>
    public List<Train> Trains(DateTime firstDay, DateTime lastDay)
    {
        var delays = Data.Delays.Concat(Status.Delays).ToList();
        var trains = new List<Train>();
        foreach (var r in Data.Routes)
            foreach (var (dir, d) in new[] { ("Out", r.Out), ("Back", r.Back) })
            {
                var stops = StopsOf(d);
                for (var day = firstDay.Date; day <= lastDay.Date; day = day.AddDays(1))
                    for (var t = day + Train.Clock(d.First); t <= day + Train.Clock(d.Last); t = t.AddMinutes(r.Every))
                        trains.Add(new Train(r, dir, t, stops, Status, delays));
            }
        return trains;
    }

    public Train FindTrain(string id)
    {
        var p = (id ?? "").Split('-');
        if (p.Length != 3 || !DateTime.TryParseExact(p[2], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
            return null;
        return Trains(start, start).FirstOrDefault(t => t.Id == id);
    }

    public ClosureData Closure(string crs) => Status.Closures.FirstOrDefault(c => c.Crs == crs);

    /// <summary>The next trains calling at crs from the given time, by scheduled departure.</summary>
    public List<(Train Train, int Index)> Departures(string crs, DateTime from, int count) =>
        Trains(from.AddDays(-1), from.AddDays(1))
            .Select(t => (Train: t, Index: t.Index(crs)))
            .Where(x => x.Index >= 0 && x.Index < x.Train.Stops.Count - 1 && x.Train.Sched(x.Index) >= from)
            .OrderBy(x => x.Train.Sched(x.Index)).Take(count).ToList();

    public record Leg(Train Train, int From, int To)
    {
        public DateTime Depart => Train.Sched(From);
        public DateTime Arrive => Train.Sched(To);
    }

    /// <summary>
    /// Up to count journeys from a to b leaving at or after time (or arriving by it): direct when one
    /// route serves both in that order, else with one change where a second route goes on to b.
    /// </summary>
    public List<List<Leg>> Journeys(string a, string b, DateTime time, bool isDeparture, int count)
    {
        var trains = Trains(time.AddDays(-1), time.AddDays(1));
        bool Serves(Train t, string x, string y) => t.Index(x) >= 0 && t.Index(x) < t.Index(y);
        var direct = trains.Any(t => Serves(t, a, b));
        var options = new List<List<Leg>>();
        List<Train> toB = direct ? [] : trains.Where(t => t.Index(b) > 0 && t.Calls(t.Index(b))
            && Math.Abs((t.Start - time).TotalHours) < 6).ToList();
        foreach (var t1 in trains.Where(t => t.Index(a) >= 0))
        {
            int i = t1.Index(a);
            if (Math.Abs((t1.Sched(i) - time).TotalHours) > 4) continue;
            if (direct)
            {
                if (Serves(t1, a, b) && (t1.Cancelled || t1.Calls(i) && t1.Calls(t1.Index(b))))
                    options.Add([new Leg(t1, i, t1.Index(b))]);
                continue;
            }
            if (!t1.Calls(i)) continue;
            List<Leg> best = null;
            for (int k = i + 1; k < t1.Stops.Count; k++)
            {
                if (!t1.Calls(k)) continue;
                var x = t1.Stops[k].Crs;
                var ready = t1.Actual(k).AddMinutes(Data.MinimumChangeMinutes);
                var t2 = toB.Where(t => t.Route != t1.Route || t.Dir != t1.Dir)
                    .Where(t => Serves(t, x, b) && t.Calls(t.Index(x)) && t.Sched(t.Index(x)) >= ready)
                    .MinBy(t => t.Sched(t.Index(b)));
                if (t2 != null && (best == null || t2.Sched(t2.Index(b)) < best[1].Arrive))
                    best = [new Leg(t1, i, k), new Leg(t2, t2.Index(x), t2.Index(b))];
            }
            if (best != null) options.Add(best);
        }
        // Drop journeys that another leaves no earlier than and arrives no later than.
        var kept = options.Where(o => !options.Any(p => p != o && !p.Any(l => l.Train.Cancelled)
                && p[0].Depart >= o[0].Depart && p[^1].Arrive <= o[^1].Arrive
                && (p[0].Depart > o[0].Depart || p[^1].Arrive < o[^1].Arrive || options.IndexOf(p) < options.IndexOf(o))))
            .ToList();
        return isDeparture
            ? kept.Where(o => o[0].Depart >= time).OrderBy(o => o[0].Depart).Take(count).ToList()
            : kept.Where(o => o[^1].Arrive <= time).OrderByDescending(o => o[^1].Arrive).Take(count).OrderBy(o => o[0].Depart).ToList();
    }

    /// <summary>Straight-line distance in km between two stations.</summary>
    public double Distance(string a, string b)
    {
        var (_, lat1, lon1) = Stations[a];
        var (_, lat2, lon2) = Stations[b];
        double R(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }
}
