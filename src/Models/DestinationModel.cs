/*
 * Describes one observable destination entry: a type or custom name, a station code, the resolved
 * station, flags for nearest and busy states, an optional override location, and a list of
 * upcoming trains. Every setter raises change notification through SetProperty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using WeltaTix.Models.Data;
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace WeltaTix.Models
{
	public class DestinationModel : ObservableObject
	{
		private string name;

		private string crs;

		private DestinationType type;

		private Station station;

		private bool isNearest;

		private bool isBusy;

		private bool overrideNearest;

		private Microsoft.Maui.Devices.Sensors.Location overrideLocation;

		/// <summary>
		/// Each new instance gets a fresh Guid; a deserialized value replaces it when present.
		/// </summary>
		public Guid Id { get; set; } = Guid.NewGuid();

		public string Name
		{
			// The stored name is shown only for DestinationType.Other; any other type shows the
			// enum member's name and ignores the stored one.
			get => Type == DestinationType.Other ? name : Type.ToString();
			set => SetProperty(ref name, value);
		}

		public string Crs
        {
            get => crs;
            set => SetProperty(ref crs, value);
        }

        public DestinationType Type
		{
			get => type;
			set => SetProperty(ref type, value);
		}

		[JsonIgnore]
		public Station Station
		{
			get => station;
			set => SetProperty(ref station, value);
		}

		public bool IsNearest
        {
			get => isNearest;
			set => SetProperty(ref isNearest, value);
        }

		public bool IsBusy
        {
			get => isBusy;
			set => SetProperty(ref isBusy, value);
        }

		public bool OverrideNearest 
		{ 
			get => overrideNearest;
			set => SetProperty(ref overrideNearest, value);
		}

		public Microsoft.Maui.Devices.Sensors.Location OverrideLocation
        {
			get => overrideLocation;
			set => SetProperty(ref overrideLocation, value);
        }

		[JsonIgnore]
		public ObservableCollection<JourneyOptionModel> NextTrains { get; set; } = new();
	}
}
