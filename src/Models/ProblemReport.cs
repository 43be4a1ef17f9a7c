/*
 * Carries a problem report: the station, contact details, a no-contact flag, the message and image
 * data held as a string.
 */
namespace WeltaTix.Models
{
    public class ProblemReport
    {
        public ProblemReport() { }

        public string UniqueId { get; set; }
        public string Station { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool RequestedNoContact { get; set; }
        public string Message { get; set; }
        public string ImageData { get; set; }
    }
}
