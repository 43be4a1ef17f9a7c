/*
 * Picks the MAUI template for a train progress item: tunnel items get the bridge template, and
 * other items get the line or description template depending on whether their Description has
 * visible text.
 */
using WeltaTix.Models;
using Microsoft.Maui.Controls;

namespace WeltaTix.Views.Templates.TrainProgress
{
    public class TrainProgressTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TrainProgressLineTemplate { get; set; }
        public DataTemplate TrainProgressWithDescriptionTemplate { get; set; }
        public DataTemplate TrainProgressBridgeTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is TunnelModel)
            {
                return TrainProgressBridgeTemplate;
            }

            // A Description that is null or whitespace-only, or an item that is not a
            // TrainProgressModel, yields the line template.
            return string.IsNullOrWhiteSpace((item as TrainProgressModel)?.Description)
                ? TrainProgressLineTemplate
                : TrainProgressWithDescriptionTemplate;
        }
    }
}
