/*
 * Kinds of destination, Home through Other, with ordinals 0 to 3.
 */
namespace WeltaTix.Models
{
    public enum DestinationType
    {
        Home,
        Work,
        School,
        Other
    }
}
