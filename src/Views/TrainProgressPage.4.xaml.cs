using WeltaTix.ViewModels;
using WeltaTix.Views.Templates.TrainProgress;
using CommunityToolkit.Maui.Views;

namespace WeltaTix.Views;

public partial class TrainProgressPage : ContentPage, IPopupPage
{
    public TrainProgressPage(TrainProgressViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    public IDictionary<string, object> Parameters
    {
        get => parameters;
        set
        {
            parameters = value;
            (BindingContext as IQueryAttributable)?.ApplyQueryAttributes(value);
        }
    }
    private IDictionary<string, object> parameters;

    private object LoadTrainProgressLineTemplate() => new TrainProgressLineTemplate();

    private object LoadEmptyViewTemplate() => CreateBusyIndicatorTemplate().CreateContent();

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
