/*
 * Plans journeys and keeps a short list of recent searches. GetJourneyPlanner fetches a plan from
 * the remote API, caches it in memory for five minutes, and fills in station objects for the plan,
 * its options and their legs. GetCorrectHeadingCrs adjusts a leg's heading station using a fixed
 * ordered list of station codes. AddRecent and GetRecent read and write a list of recent journeys
 * in device preferences under one key. PopulateFareSavings attaches a savings summary to
 * season-style fares by comparing them with the cheapest return fare.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using WeltaTix.Extensions;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.ViewModels;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace WeltaTix.Services
{
    public class JourneyPlannerService
    {
        private readonly RemoteAPIService remoteAPIService;
        private readonly StationsService stationsService;
        private readonly IMemoryCache memoryCache;

        /// <summary>
        /// All three dependencies are stored unchanged; the planner, heading lookups and
        /// recent-journey methods resolve stations through the shared StationsService.
        /// </summary>
        public JourneyPlannerService(RemoteAPIService remoteAPIService,
            StationsService stationsService,
            IMemoryCache memoryCache)
        {
            this.remoteAPIService = remoteAPIService;
            this.stationsService = stationsService;
            this.memoryCache = memoryCache;
        }

        /// <summary>
        /// The cache key joins origin, destination, the departure/arrival flag and the time, so a
        /// change in any of these triggers a new remote request.
        /// </summary>
        public async Task<JourneyPlan> GetJourneyPlanner(string originCrs, string destinationCrs, DateTime time, bool isDepartureTime)
        {
            // Use in memory caching here for 5 minutes rather than repeat requests
            return await memoryCache.GetOrCreateAsync($"{originCrs}:{destinationCrs}:{isDepartureTime}:{time}", async e =>
            {
                // The factory only runs on a cache miss, so station lookups below happen once per
                // cached plan rather than once per call.
                JourneyPlan plan = await remoteAPIService.GetJourneyPlanner(originCrs, destinationCrs, time, isDepartureTime);

                // Populate station objects
                plan.Origin = await stationsService.GetStationByCrs(plan.OriginCRS);
                plan.Destination = await stationsService.GetStationByCrs(plan.DestinationCRS);

                foreach (JourneyOptionModel option in plan.Journeys)
                {
                    // Each leg is paired with its index so the following leg in the same option
                    // can be linked below.
                    foreach ((JourneyLegModel leg, int i) in option.Legs.Select((leg, i) => (leg, i)))
                    {
                        leg.Origin = await stationsService.GetStationByCrs(leg.OriginCRS);
                        leg.Destination = await stationsService.GetStationByCrs(leg.DestinationCRS);
                        // The heading station is resolved from the corrected code rather than the
                        // raw TrainHeading value.
                        leg.HeadingStation = await stationsService.GetStationByCrs(GetCorrectHeadingCrs(leg.TrainHeading, leg.OriginCRS, leg.DestinationCRS));

                        // Next leg is useful when a train splits and you may have 2 platform numbers
                        leg.NextLeg = option.Legs.Count > i + 1 ? option.Legs[i + 1] : null;
                    }
                }

                // The expiry is absolute, so a cached plan is discarded five minutes after it was
                // built even if it keeps being read.
                e.SetAbsoluteExpiration(DateTime.Now.AddMinutes(5));
                return plan;
            });
        }
        /// <summary>
        /// Ordered list of station codes along one route; GetCorrectHeadingCrs relies on the
        /// position of each code, and its last entry is the fallback heading.
        /// </summary>
        private string[] routeOrder = {"CTR", "BAC", "CPU", "ELP", "OVE", "LTT", "HOO", "ERA", "BMR", "BOM", "SPI", "PSL", "BEB", "RFY", "GNL", "BKC", "WKI", "HYK",
                            "MNR", "MEO", "MRT", "LSW", "BID", "NBN", "WLG", "WLV", "BKN", "BKP", "CNP", "BKQ", "LVJ", "MRF", "LIV", "LVC"};
        /// <summary>
        /// Returns the heading unchanged unless the origin is on the list, the destination appears
        /// at or after it, and the heading does not appear at or after the destination. Example:
        /// origin CTR (index 0), destination HYK (index 17) and heading BKQ (index 29) keeps BKQ. A
        /// heading code not on the list returns LVC. If the destination comes before the origin,
        /// the search from the origin's index finds nothing and the heading is kept.
        /// </summary>
        public string GetCorrectHeadingCrs(string headingCrs, string originCrs, string destinationCrs)
        {
            // Auto-Correct train headings, RTT API appears to always list BKQ (for Sandhills) as the final stop on the Northern Line
            if (Array.IndexOf(routeOrder, originCrs) == -1)
            {
                return headingCrs;
            }
            int startIndex = Array.IndexOf(routeOrder, originCrs);
            int indexOfEnd = Array.IndexOf(routeOrder, destinationCrs, startIndex);
            if (indexOfEnd > -1 && Array.IndexOf(routeOrder, headingCrs, indexOfEnd) == -1)
            {
                return "LVC";
            }
            return headingCrs;
        }
        
        /// <summary>
        /// Stored entries count as duplicates when route, outgoing time of day and departure flag
        /// match. If either entry is a return, the return times of day must also match. A single
        /// search therefore never removes a stored return entry.
        /// </summary>
        public void AddRecent(string from, string to, DateTime outgoing, DateTime? returntime, bool isDeparture)
        {
            List<RecentJourney> recent = Preferences.Default.GetObject<List<RecentJourney>>(RECENT_PLANS, new List<RecentJourney>());

            // Remove duplicates
            foreach (RecentJourney r in recent.Where(r => r.FromCrs == from && r.ToCrs == to && r.Outgoing.TimeOfDay == outgoing.TimeOfDay && r.IsDeparture == isDeparture && (r.IsReturn || returntime.HasValue ? r.Return.TimeOfDay == returntime?.TimeOfDay : true)).ToList())
            {
                // The matches are copied with ToList first, so removing them does not change the
                // list while it is still being enumerated.
                recent.Remove(r);
            }
            // Add latest 1 to top
            recent.Insert(0, new RecentJourney
            {
                FromCrs = from,
                ToCrs = to,
                Outgoing = outgoing,
                IsReturn = returntime.HasValue,
                Return = returntime ?? DateTime.MinValue,
                IsDeparture = isDeparture
            });

            // save top 5 
            Preferences.Default.SetObject(RECENT_PLANS, recent.Take(5));
        }

        const string RECENT_PLANS = "recent_plans";

        /// <summary>
        /// Station objects are resolved on every load and are not written back to preferences; only
        /// the codes are stored.
        /// </summary>
        public async Task<List<RecentJourney>> GetRecent()
        {
            List<RecentJourney> recent = Preferences.Default.GetObject<List<RecentJourney>>(RECENT_PLANS, new List<RecentJourney>());
            foreach (RecentJourney plan in recent)
            {
                plan.From = await stationsService.GetStationByCrs(plan.FromCrs);
                plan.To = await stationsService.GetStationByCrs(plan.ToCrs);
            }
            return recent;
        }

        public void PopulateFareSavings(JourneyOptionModel journeyOption)
        {
            // Min over nullable values yields null when no fare description contains "return", and
            // then no savings text is produced.
            double? cheapestReturnFare = journeyOption.Fares.Where(f => f.Description.Contains("return", StringComparison.InvariantCultureIgnoreCase)).Min(f => (double?)f.Amount);

            foreach (FareModel fare in journeyOption.Fares)
            {
                switch (fare.Description)
                {
                    case "Bramevik Weekly":
                        PopulateSummary(fare, 5);
                        break;
                    case "Bramevik Monthly":
                        PopulateSummary(fare, 21);
                        break;
                    case "Bramevik School Term":
                        PopulateSummary(fare, 65);
                        break;
                    case "Bramevik Annual":
                        PopulateSummary(fare, 260);
                        break;
                    default:
                        PopulateSummary(fare, 0);
                        break;
                }
            }

            // The saving equals the cheapest return times the trip count, minus the fare. Example:
            // cheapest return 10.00 and a weekly fare of 40.00 with 5 trips gives "Save £10.00".
            void PopulateSummary(FareModel fare, int numberOfReturns)
            {
                if (numberOfReturns > 0 && cheapestReturnFare.HasValue)
                {
                    fare.SaveSummary = new FormattedString()
                    {
                        Spans =
                        {
                            new Span { Text = "Save ", FontFamily="Sailec" },
                            new Span { Text = $"£{((cheapestReturnFare * numberOfReturns) - fare.Amount):N2}", FontFamily="SailecBold" },
                            new Span { Text = $" based on {numberOfReturns} return trips", FontFamily="Sailec" }
                        }
                    };
                }
                else
                {
                    // A fare with no trip count or no return fare to compare against gets an empty
                    // text, which replaces any earlier summary.
                    fare.SaveSummary = new FormattedString();
                }
            }
        }
    }
}
