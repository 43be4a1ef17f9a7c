/*
 * Describes a saved journey search: the two stations' CRS codes, whether it is a return trip, a
 * departure flag, and the outgoing and return times.
 */
using System.Text.Json.Serialization;
using WeltaTix.Models.Data;

namespace WeltaTix.ViewModels;

public class RecentJourney
{
    public string FromCrs { get; set; }
    public string ToCrs { get; set; }
    /// <summary>
    /// Excluded from JSON, so a serialised journey carries only the CRS codes, not the Station
    /// objects.
    /// </summary>
    [JsonIgnore]
    public Station From { get; set; }
    [JsonIgnore]
    public Station To { get; set; }
    public bool IsReturn { get; set; }
    public bool IsDeparture { get; set; }
    public DateTime Outgoing { get; set; }
    public DateTime Return { get; set; }
}
