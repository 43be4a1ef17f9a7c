// Stand-in for Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics (not served here): reports go to standard error.
namespace Microsoft.AppCenter
{
    static class Report
    {
        public static string Format(IDictionary<string, string> properties) =>
            properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }

        public string Text { get; set; }
    }

    public static class Crashes
    {
        /// <summary>
        /// Only the attachment file names are written and their Text is dropped, whereas App Center
        /// uploads each attachment with the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var names = attachments == null || attachments.Length == 0 ? "" : " attachments: " + string.Join(", ", attachments.Select(a => a?.FileName));
            Console.Error.WriteLine($"[Crashes] TrackError{Report.Format(properties)}{names}: {exception}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"[Analytics] TrackEvent {name}{Report.Format(properties)}");
    }
}
