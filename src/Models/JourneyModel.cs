/*
 * Observable pair of a description and a station; each setter raises change notification only when
 * the value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WeltaTix.Helpers;
using WeltaTix.Models.Data;

namespace WeltaTix.Models
{
    public class JourneyModel : ObservableObject
    {

        private string description;
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }


        private Station station;
        public Station Station
        {
            get => station;
            set => SetProperty(ref station, value);
        }
    }
}
