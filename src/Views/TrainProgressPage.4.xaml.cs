using WeltaTix.ViewModels;
using CommunityToolkit.Maui.Views;

namespace WeltaTix.Views;

public partial class TrainProgressPage : ContentPage, IPopupPage
{
    public TrainProgressPage()
    {
        InitializeComponent();
    }

    private static DataTemplate CreateBusyIndicatorTemplate()
    {
        // Each template instantiation runs this factory, giving every use its own indicator.
        return new DataTemplate(() =>
        {
            var indicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // "IsBusy" resolves against the inherited BindingContext, so visibility and spinning
            // switch together.
            indicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            return indicator;
        });
    }
}
