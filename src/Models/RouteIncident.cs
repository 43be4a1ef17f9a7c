/*
 * Describes a route incident, with Timestamp marked for the yyyy-MM-dd HH:mm:ss format and Type
 * read and written as its enum name in JSON.
 */
using System.Text.Json.Serialization;
using WeltaTix.Converters;

namespace WeltaTix.Models
{
    public class RouteIncident
    {
        public string RemoteId { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        [JsonDateTimeFormat("yyyy-MM-dd HH:mm:ss")]
        public DateTime Timestamp { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public IncidentType Type { get; set; }
    }
}
