/*
 * Pairs a fixed address and description with a Location that raises a change notification only
 * when the value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Devices.Sensors;

namespace WeltaTix.Models
{
    public class Position : ObservableObject
    {
        Location _location;
        public string Address { get; }
        public string Description { get; }
        public Location Location
        {
            get
            {
                return _location;
            }
            set
            {
                // The null check keeps Equals from being called on null. Setting an equal value
                // raises no notification.
                if (Location == null || !_location.Equals(value))
                {
                    _location = value;
                    OnPropertyChanged(nameof(Location));
                }
            }
        }
        public Position(string address, string description, Location location)
        {
            Address = address;
            Description = description;
            // This goes through the setter, so the constructor also raises a Location
            // notification.
            Location = location;
        }
    }
}
