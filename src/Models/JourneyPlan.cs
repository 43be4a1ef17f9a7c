/*
 * Holds a planned journey: origin and destination as codes and as station objects, a switch-off
 * flag with its message, the departure time and the list of journey options.
 */
using WeltaTix.Converters;
using WeltaTix.Models.Data;
using System;
using System.Collections.Generic;

namespace WeltaTix.Models
{
    public class JourneyPlan
    {
        public string OriginCRS { get; set; }
        public string DestinationCRS { get; set; }
        public Station Origin { get; set; }
        public Station Destination { get; set; }
        public bool IncludesSwitchOff { get; set; }
        public string SwitchOffMessage { get; set; }
        [JsonDateTimeTicksFormat]
        public DateTime Depart { get; set; }
        public List<JourneyOptionModel> Journeys { get; set; }
    }    
}
