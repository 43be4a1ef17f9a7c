/*
 * Models one leg of a journey: origin and destination, scheduled and actual times, operator and
 * transport mode. Status text and colour are derived by comparing scheduled with actual times. The
 * line colour is derived from the station line sets and cached. Legs form a chain through NextLeg,
 * which gives the change time to the following leg.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using WeltaTix.Converters;
using WeltaTix.Helpers;
using WeltaTix.Models.Data;
using System;
using System.Text.Json.Serialization;

namespace WeltaTix.Models
{
	public class JourneyLegModel : ObservableObject
	{
		public JourneyLegModel()
        {
			// DepartAct has no notifying setter, so this per-second callback is what makes
			// bindings re-read it.
			TimerMethod.EverySecond(() => OnPropertyChanged(nameof(DepartAct)));
        }

		public string OriginCRS { get; set; }

		public Station Origin { get; set; }

		public string DestinationCRS { get; set; }

		public Station Destination { get; set; }

		[JsonDateTimeTicksFormat]
		public DateTime DepartSch { get; set; }

		[JsonDateTimeTicksFormat]
		public DateTime DepartAct { get; set; }

		[JsonDateTimeTicksFormat]
		public DateTime ArrivalSch { get; set; }

		[JsonDateTimeTicksFormat]
		public DateTime ArrivalAct { get; set; }

		/// <summary>
		/// Requires exact equality including seconds; any difference, early or late, counts as not
		/// OK and shows "Exp HH:mm".
		/// </summary>
		public bool DepartStatusOk => DepartSch == DepartAct;

		public string DepartStatus
		{
			get
			{
				if (!DepartStatusOk)
				{
					return $"Exp { DepartAct:HH:mm}";
				}
				return "On time";
			}
		}

		public Color DepartStatusColor
		{
			get
			{
				if (!DepartStatusOk)
				{
					return ColorConstants.ToColor(ColorConstants.WarningTextColor);
				}

				return Colors.Gray;
			}
		}

		public bool ArrivalStatusOk => ArrivalSch == ArrivalAct;

		public string ArrivalStatus
		{
			get
			{
				if (ArrivalSch != ArrivalAct)
				{
					return $"Exp {ArrivalAct:HH:mm}";
				}
				return "On time";
			}
		}

		public Color ArrivalStatusColor
		{
			get
			{
				if (!ArrivalStatusOk)
				{
					return ColorConstants.ToColor(ColorConstants.WarningTextColor);
				}

				return Colors.Gray;
			}
		}

		public string Operator { get; set; }

		public string TransportMode { get; set; }

		/// <summary>
		/// Only "BUS" and "REPLACEMENT_BUS" count as bus; every other value, including null, is a
		/// train.
		/// </summary>
		public LegType Type => TransportMode == "BUS" || TransportMode == "REPLACEMENT_BUS" ? LegType.Bus : LegType.Train;

		public string TrainSummary
		{
			get
			{
				if (Type != LegType.Train)
				{
					return "Bus service";
				}

				return Operator + " train to " + HeadingStation.Name;
			}
		}

		public string TrainHeading { get; set; }

		public Station HeadingStation { get; set; }

		private LineModel line;
		public LineModel Line
		{
			get
			{
				// Computed once and cached. A bus always gets a black "BUS" line. A train uses the
				// first line shared by origin, destination and heading station, and falls back to
				// a black "TRAIN" line when the lookup finds no model.
				if (line == null)
				{
					if (Type == LegType.Bus)
					{
						line = new LineModel()
						{
							Color = Colors.Black,
							Name = "BUS"
						};
					}
					else
					{
						try
						{
							// An empty three-way intersection makes First throw
							// InvalidOperationException; a null line collection throws
							// ArgumentNullException. Both are caught below.
							line = LineModel.GetLineModels((Origin.Lines.Intersect(Destination.Lines).Intersect(HeadingStation.Lines)).First().ToString()).FirstOrDefault()
								?? new LineModel()
								{
									Color = Colors.Black,
									Name = "TRAIN"
								};
						}
						catch (Exception e) when (e is ArgumentNullException or InvalidOperationException)
						{ 
							//Something has gone wrong
							Microsoft.AppCenter.Crashes.Crashes.TrackError(new ApplicationException($"Error determining line colour for Origin:{OriginCRS} to Destination:{DestinationCRS} with Heading:{HeadingStation?.CrsCode}"));
							// The fallback is not cached, so every read after a failure recomputes
							// and reports again.
							return new LineModel()
							{
								Color = Colors.Black,
								Name = "TRAIN"
							};
						}
					}
				}
				return line;
			}
		}

		public JourneyLegModel NextLeg { get; set; }

		/// <summary>
		/// Next leg's actual departure minus this leg's actual arrival, e.g. arriving 10:05 and
		/// leaving 10:17 gives 12 minutes; zero when there is no next leg.
		/// </summary>
		public TimeSpan ChangeDuration => NextLeg?.DepartAct - ArrivalAct ?? TimeSpan.Zero;
	}

}
