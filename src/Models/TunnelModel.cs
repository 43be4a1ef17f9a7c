/*
 * Marks a tunnel section in a route's progress list, with a default line colour; it counts as
 * passed once SectionEnd is before the current local time, checked again on each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace WeltaTix.Models
{
    public class TunnelModel : ObservableObject, ITrainProgressModel
    {
        public string Name { get; set; }
        public Color LineColor { get; set; } = Color.Parse("#006db4");
        public DateTime SectionStart { get; set; }
        public DateTime SectionEnd { get; set; }
        public DateTime StopTime { get; set; }
        public bool IsPassed => SectionEnd < DateTime.Now;
    }
}
