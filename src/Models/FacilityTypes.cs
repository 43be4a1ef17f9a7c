/*
 * Facility flags. Each member is a distinct power of two, so a stop's facilities can be ORed into
 * one value. Each member carries a display Description, and most also carry an Icon glyph string.
 */
using System.ComponentModel;
using WeltaTix.Converters;

namespace WeltaTix.Models;

[Flags]
public enum FacilityTypes
{
	/// <summary>
	/// Zero means no facilities and has no Description or Icon.
	/// </summary>
	None = 0,

	[Description("Cycle Racks")]
	[Icon("\uF84A")]
	CycleRacks = 1,

	[Description("Help Point")]
	[Icon("\uF60B")]
	HelpPoint = 2,

	[Description("CCTV")]
	[Icon("\uF8AC")]
	CCTV = 4,

	[Description("Induction Loop")]
	[Icon("\uF2A4")]
	InductionLoop = 8,

	[Description("Shelter")]
	[Icon("\uF54E")]
	Shelter = 16,

	[Description("Real Time Information")]
	[Icon("\uF4D9")]
	RealTimeInformation = 32,

	[Description("Toilets")]
	[Icon("\uE23A")]
	Toilets = 64,

	[Description("Car Park")]
	[Icon("\uF615")]
	CarPark = 128,

	[Description("Lost Property")]
	[Icon("\uF0F2")]
	LostProperty = 256,

	/// <summary>
	/// Unlike the members around it, GoCycle has no Icon attribute.
	/// </summary>
	[Description("Go Cycle")]
	GoCycle = 512,

	[Description("Ticket Machines")]
	[Icon("\uF145")]
	TicketMachines = 1024,

	[Description("Lifts")]
	[Icon("\uE16D")]
	Lifts = 2048,

	[Description("Mtogo")]
	[Icon("\uF290")]
	MtoGo = 4096,

	[Description("Escalators")]
	[Icon("\uE171")]
	Escalators = 8192,

	[Description("Cash Point")]
	[Icon("\uF53B")]
	CashPoint = 16384,

	/// <summary>
	/// The highest flag, 32768, is bit 15, so all sixteen facilities fit in the low 16 bits. This
	/// member also has no Icon.
	/// </summary>
	[Description("Bike & Go")]
	BikeGo = 32768
}
