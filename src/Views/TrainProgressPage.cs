/*
 * Builds the train progress page in code: a header bound to DepartureModel's name, via text and
 * line badge, a busy spinner, and a scrolling stack that draws DepartureModel.Calling through a
 * template selector. Train and sub icons start hidden and sit above the stack by ZIndex.
 */
using CommunityToolkit.Maui.Converters;
using WeltaTix.Views.Templates.TrainProgress;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace WeltaTix.Views;

public partial class TrainProgressPage : ContentPage, IPopupPage
{
    private ScrollView progressScrollView;
    private VerticalStackLayout progressStack;
    private Image trainIcon;
    private Image subIcon;

    /// <summary>
    /// Fields are registered by name before layout so they can be looked up through the page's name
    /// scope.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("progressScrollView")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("progressStack")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("trainIcon")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("subIcon")]
    private void InitializeComponent()
    {
        INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);

        this.progressScrollView = new ScrollView();
        this.progressStack = new VerticalStackLayout();
        this.trainIcon = new Image();
        this.subIcon = new Image();

        nameScope.RegisterName("progressScrollView", this.progressScrollView);
        if (this.progressScrollView.StyleId == null)
            this.progressScrollView.StyleId = "progressScrollView";
        nameScope.RegisterName("progressStack", this.progressStack);
        if (this.progressStack.StyleId == null)
            this.progressStack.StyleId = "progressStack";
        nameScope.RegisterName("trainIcon", this.trainIcon);
        if (this.trainIcon.StyleId == null)
            this.trainIcon.StyleId = "trainIcon";
        nameScope.RegisterName("subIcon", this.subIcon);
        if (this.subIcon.StyleId == null)
            this.subIcon.StyleId = "subIcon";

        var isStringNotNullOrWhiteSpaceConverter = new IsStringNotNullOrWhiteSpaceConverter();
        var invertedBoolConverter = new InvertedBoolConverter();
        var resources = new ResourceDictionary
        {
            { "IsStringNotNullOrWhiteSpaceConverter", isStringNotNullOrWhiteSpaceConverter },
            { "InvertedBoolConverter", invertedBoolConverter }
        };

        this.Title = "Train Progress";
        this.SetAppThemeColor(BackgroundColorProperty, (Color)FindStaticResource("Gray10"), (Color)FindStaticResource("Black"));

        var title = new Label
        {
            Text = "Train Progress",
            Style = (Style)FindStaticResource("TitleLabel")
        };
        var titleView = new StackLayout();
        titleView.Children.Add(title);
        Shell.SetTitleView(this, titleView);

        var lineTemplate = new DataTemplate(LoadTrainProgressLineTemplate);
        this.Resources.Add("TrainProgressLineTemplate", lineTemplate);
        var withDescriptionTemplate = new DataTemplate(LoadTrainProgressWithDescriptionTemplate);
        this.Resources.Add("TrainProgressWithDescriptionTemplate", withDescriptionTemplate);
        var bridgeItemTemplate = new DataTemplate(LoadTrainProgressBridgeTemplate);
        this.Resources.Add("TrainProgressBridgeTemplate", bridgeItemTemplate);

        var trainProgressTemplateSelector = new TrainProgressTemplateSelector
        {
            TrainProgressLineTemplate = lineTemplate,
            TrainProgressWithDescriptionTemplate = withDescriptionTemplate,
            TrainProgressBridgeTemplate = bridgeItemTemplate
        };
        this.Resources.Add("TrainProgressTemplateSelector", trainProgressTemplateSelector);
        this.Resources.Add(resources);

        var grid = new Grid
        {
            Margin = new Thickness(-1, -1, -1, 0)
        };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        var headerBorder = new Border
        {
            StrokeThickness = 0.0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(0.0, 0.0, 15.0, 15.0) },
            HeightRequest = 100.0,
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetRow(headerBorder, 0);
        headerBorder.SetAppThemeColor(BackgroundColorProperty, (Color)FindStaticResource("Primary"), (Color)FindStaticResource("PrimaryDark"));

        var headerGrid = new Grid
        {
            Margin = new Thickness(20.0),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            HorizontalOptions = LayoutOptions.Fill
        };

        var headerIcon = new Image
        {
            Source = ImageSource.FromFile("trainprogress"),
            Aspect = Aspect.AspectFit,
            HeightRequest = 50.0,
            WidthRequest = 50.0,
            Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(headerIcon, 0);
        headerGrid.Children.Add(headerIcon);

        var destinationLayout = new StackLayout();
        Grid.SetColumn(destinationLayout, 1);
        var destinationLabel = new Label
        {
            FontFamily = "SailecBold",
            FontSize = 20.0
        };
        destinationLabel.SetBinding(Label.TextProperty, "DepartureModel.Name");
        destinationLayout.Children.Add(destinationLabel);

        var viaLayout = new HorizontalStackLayout();
        var viaCaptionLabel = new Label
        {
            Text = "via",
            FontSize = 14.0,
            Margin = new Thickness(0.0, 0.0, 5.0, 0.0)
        };
        viaCaptionLabel.SetBinding(IsVisibleProperty, new Binding("DepartureModel.Via", converter: isStringNotNullOrWhiteSpaceConverter));
        viaLayout.Children.Add(viaCaptionLabel);
        var viaLabel = new Label
        {
            FontFamily = "SailecBold",
            FontSize = 16.0
        };
        viaLabel.SetBinding(Label.TextProperty, "DepartureModel.Via");
        viaLayout.Children.Add(viaLabel);
        destinationLayout.Children.Add(viaLayout);
        headerGrid.Children.Add(destinationLayout);

        var lineBadge = new Border
        {
            StrokeThickness = 0.0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0) },
            Padding = new Thickness(10.0, 3.0),
            Margin = new Thickness(15.0, 0.0, 0.0, 0.0),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetColumn(lineBadge, 1);
        lineBadge.SetBinding(BackgroundColorProperty, "DepartureModel.LineModel.Color");
        var lineNameLabel = new Label
        {
            TextColor = Colors.White,
            FontFamily = "SailecBold",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14.0
        };
        lineNameLabel.SetBinding(Label.TextProperty, "DepartureModel.LineModel.Name");
        lineBadge.Content = lineNameLabel;
        headerGrid.Children.Add(lineBadge);
        headerBorder.Content = headerGrid;
        grid.Children.Add(headerBorder);

        var activityIndicator = new ActivityIndicator
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0.0, 120.0, 0.0, 20.0)
        };
        activityIndicator.SetBinding(IsVisibleProperty, "IsBusy");
        activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        grid.Children.Add(activityIndicator);

        Grid.SetRow(this.progressScrollView, 1);
        this.progressScrollView.Margin = DeviceInfo.Idiom == DeviceIdiom.Phone
            ? new Thickness(0)
            : new Thickness(20, 0, 10, 0);

        var progressGrid = new Grid();

        this.progressStack.ZIndex = 50;
        this.progressStack.Margin = new Thickness(0.0, 0.0, 0.0, 90.0);
        this.progressStack.SetBinding(BindableLayout.ItemsSourceProperty, "DepartureModel.Calling");
        BindableLayout.SetItemTemplateSelector(this.progressStack, trainProgressTemplateSelector);
        var emptyViewTemplate = new DataTemplate(LoadEmptyViewTemplate);
        BindableLayout.SetEmptyViewTemplate(this.progressStack, emptyViewTemplate);
        progressGrid.Children.Add(this.progressStack);

        this.trainIcon.ZIndex = 100;
        this.trainIcon.IsVisible = false;
        this.trainIcon.Source = ImageSource.FromFile("trainprogress");
        Grid.SetColumn(this.trainIcon, 0);
        this.trainIcon.VerticalOptions = LayoutOptions.Start;
        this.trainIcon.HorizontalOptions = LayoutOptions.Start;
        this.trainIcon.HeightRequest = 30.0;
        this.trainIcon.WidthRequest = 30.0;
        progressGrid.Children.Add(this.trainIcon);

        this.subIcon.ZIndex = 110;
        this.subIcon.Opacity = 0.0;
        this.subIcon.Source = ImageSource.FromFile("submarine");
        Grid.SetColumn(this.subIcon, 0);
        this.subIcon.VerticalOptions = LayoutOptions.Start;
        this.subIcon.HorizontalOptions = LayoutOptions.Start;
        this.subIcon.HeightRequest = 30.0;
        this.subIcon.WidthRequest = 30.0;
        progressGrid.Children.Add(this.subIcon);

        this.progressScrollView.Content = progressGrid;
        grid.Children.Add(this.progressScrollView);
        this.Content = grid;
    }

    /// <summary>
    /// Page resources win; otherwise the application dictionary's indexer is used, which throws if
    /// the key is missing there too.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (this.Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current.Resources[key];
    }
}
