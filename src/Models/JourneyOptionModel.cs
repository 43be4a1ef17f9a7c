/*
 * Holds one journey option: its fares, status and ordered legs, with duration and number of
 * changes derived from the first and last legs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaTix.Models
{
	public class JourneyOptionModel : ObservableObject
	{
		public double CheapestFare { get; set; }

		public List<FareModel> Fares { get; set; }

		public bool HasProblem { get; set; }

		public string Status { get; set; }

		/// <summary>
		/// True for any status other than "NORMAL" and "ONTIME", including null.
		/// </summary>
		public bool NotNormal => Status != "NORMAL" && Status != "ONTIME";

		public bool IsCancelled => Status == "CANCELLED";

		public List<JourneyLegModel> Legs { get; set; }

		/// <summary>
		/// FirstLeg and LastLeg throw if Legs is empty.
		/// </summary>
		public JourneyLegModel FirstLeg => Legs.First();

		public JourneyLegModel LastLeg => Legs.Last();

		/// <summary>
		/// Actual arrival of the last leg minus actual departure of the first, e.g. 09:10 to 10:25
		/// gives 1h15.
		/// </summary>
		public TimeSpan Duration => LastLeg.ArrivalAct - FirstLeg.DepartAct;

		/// <summary>
		/// Three legs give "2 changes".
		/// </summary>
		public string Changes => Legs.Count() switch
		{
			1 => "direct",
			2 => "1 change",
			_ => Legs.Count() - 1 + " changes",
		};
	}
}
