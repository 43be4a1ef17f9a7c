/*
 * Day flags that combine into one value, with Monday the highest bit and Sunday the lowest.
 */
namespace WeltaTix.Models
{
    [Flags]
    public enum AlertDays
    {
        Monday = 64,
        Tuesday = 32,
        Wednesday = 16,
        Thursday = 8,
        Friday = 4,
        Saturday = 2,
        Sunday = 1,
        /// <summary>
        /// The five weekday bits combined: 64+32+16+8+4 = 124.
        /// </summary>
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday
    }
}
