/*
 * Holds one route's status with its incidents.
 */
using System.Collections.ObjectModel;

namespace WeltaTix.Models
{
    public class RainbowBoardStatus
    {
        public string RouteName { get; set; }
        public string RouteId { get; set; }
        public string StatusName { get; set; }
        public string StatusId { get; set; }
        /// <summary>
        /// Starts as an empty collection, so Incidents is not null unless it is replaced.
        /// </summary>
        public ObservableCollection<RouteIncident> Incidents { get; set; } = new ObservableCollection<RouteIncident>();
    }
}
