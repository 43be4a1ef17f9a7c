/*
 * The scope an incident applies to: a station, a service or a line.
 */
namespace WeltaTix.Models;

public enum IncidentType
{
	Station,
	Service,
	Line
}
