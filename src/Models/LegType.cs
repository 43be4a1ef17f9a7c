/*
 * Modes of a journey leg (bus, train or walk), with ordinals 0 to 2.
 */
namespace WeltaTix.Models
{
    public enum LegType
    {
        Bus,
        Train,
        Walk
    }
}
