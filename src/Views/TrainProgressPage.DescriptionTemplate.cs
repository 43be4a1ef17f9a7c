/*
 * Gives this page a data template for train progress views with descriptions, plus a helper that
 * creates one view.
 */
using WeltaTix.Views.Templates.TrainProgress;
using Microsoft.Maui.Controls;

namespace WeltaTix.Views {
    public partial class TrainProgressPage : ContentPage, IPopupPage {
        private DataTemplate TrainProgressWithDescriptionItemTemplate =>
            new DataTemplate(() => new TrainProgressWithDescriptionTemplate());

        /// <summary>
        /// Each call builds a new template and runs its factory, so it returns a new view instance.
        /// </summary>
        private object LoadTrainProgressWithDescriptionTemplate() => TrainProgressWithDescriptionItemTemplate.CreateContent();
    }
}
