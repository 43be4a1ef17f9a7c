/*
 * Stores the user's saved destinations as one list in device preferences. Each read loads the
 * whole list, and each change rewrites it. Destinations are matched by Id. GetDestinations also
 * resolves each destination's station object from its code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeltaTix.Extensions;
using WeltaTix.Models;
using Microsoft.Maui.Storage;

namespace WeltaTix.Services
{
    public class MyJourneysService
    {
        private readonly StationsService stationsService;
        const string MY_JOURNEYS = "myjourneys";

        public MyJourneysService(StationsService stationsService)
        {
            this.stationsService = stationsService;
        }

        public async Task<List<DestinationModel>> GetDestinations()
        {
            var journeys = LoadItems();
            foreach (var destination in journeys)
            {
                destination.Station = await stationsService.GetStationByCrs(destination.Crs);
            }
            return journeys;
        }

        /// <summary>
        /// Returns an error message when no station code is set and null on success, so callers
        /// check for null to detect success.
        /// </summary>
        public async Task<string> Save(DestinationModel item)
        {
            if (string.IsNullOrEmpty(item.Crs))
            {
                return "Please select a station";
            }
            
            List<DestinationModel> allDests = LoadItems();

            // An existing entry with the same Id has its fields overwritten in place. Otherwise
            // the item is appended.
            var model = allDests.Find(m => m.Id == item.Id);
            if (model != null)
            {
                model.Name = item.Name;
                model.Type = item.Type;
                model.Crs = item.Crs;
                model.OverrideLocation = item.OverrideLocation;
                model.OverrideNearest = item.OverrideNearest;
            }
            else
            {
                allDests.Add(item);
            }
            
            SaveItems(allDests);
            return null;
        }

        void SaveItems(List<DestinationModel> journeys)
        {
            Preferences.Default.SetObject(MY_JOURNEYS, journeys);
        }

        /// <summary>
        /// Returns an empty list when nothing has been saved yet under the key.
        /// </summary>
        List<DestinationModel> LoadItems()
        {
            return Preferences.Default.GetObject(MY_JOURNEYS, new List<DestinationModel>());
        }

        /// <summary>
        /// Every entry with a matching Id is removed. If none match, the unchanged list is still
        /// saved.
        /// </summary>
        public void RemoveDestination(DestinationModel item)
        {
            List<DestinationModel> allDests = LoadItems();
            allDests.RemoveAll(d => d.Id == item.Id);
            SaveItems(allDests);
        }
    }
}
