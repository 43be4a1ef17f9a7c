/*
 * Keeps the train icon in step with the view model: each CurrentProgress change finds the matching
 * row, places the icon beside it and scrolls that row into view. Parameters hands navigation
 * values to the view model when it takes query attributes. The loader methods build the line rows
 * and the busy indicator shown while the list is empty.
 */
using WeltaTix.Models;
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
        viewModel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(TrainProgressViewModel.CurrentProgress))
                ShowCurrentStop(viewModel.CurrentProgress);
        };
    }

    /// <summary>
    /// Puts the train beside the row of the stop it is heading for and scrolls that row into view.
    /// </summary>
    private void ShowCurrentStop(ITrainProgressModel stop)
    {
        // Rows are matched by reference to the item they are bound to, so a stop that is not in
        // the list hides the icon and ends the method here.
        var row = progressStack.Children.OfType<View>().FirstOrDefault(v => v.BindingContext == stop);
        trainIcon.IsVisible = row != null;
        if (row == null)
            return;

        SemanticProperties.SetDescription(trainIcon, $"Current stop: {stop.Name}");
        trainIcon.TranslationX = 25;
        // Centres the icon on the row, e.g. Y 200, Height 80 and an icon height of 40 give 220. It
        // reruns on SizeChanged because Y and Height are not final until layout.
        void Place() => trainIcon.TranslationY = row.Y + (row.Height - trainIcon.HeightRequest) / 2;
        row.SizeChanged += (s, e) => Place();
        Place();
        // The scroll is started without waiting for it and without animation.
        _ = progressScrollView.ScrollToAsync(row, ScrollToPosition.Center, false);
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
