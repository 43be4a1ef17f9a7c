/*
 * Plain data holder for one flyout menu entry: its type, colour, icon, texts, an
 * exclamation-marker flag and an untyped payload.
 */
namespace WeltaTix.Models
{
    public class FlyoutItemModel
    {
        public FlyoutItemTypes FlyoutItemType { get; set; }

        public Color BackgroundColor { get; set; }

        public string Icon { get; set; }

        public string Text { get; set; }

        public string SubText { get; set; }

        public bool ShowExclamation { get; set; }

        public object Data { get; set; }
    }
}
