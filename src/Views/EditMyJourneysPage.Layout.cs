/*
 * Builds the page's whole view tree in code, binds it to the view model and fills both lists
 * through the template loader classes.
 */
using CommunityToolkit.Maui.Converters;
using WeltaTix.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;

namespace WeltaTix.Views;

public partial class EditMyJourneysPage : ContentPage
{
	private void InitializeComponent()
	{
		var isTablet = DeviceInfo.Idiom == DeviceIdiom.Tablet;

		Shell.SetNavBarHasShadow(this, false);
		Title = "Edit My Journeys";
		SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
		SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.NavigationPage.IsNavigationBarTranslucentProperty, true);
		this.SetAppThemeColor(BackgroundColorProperty, Resource<Color>("Gray10"), Resource<Color>("Black"));

		var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };
		titleView.Children.Add(new Label
		{
			Text = "My Destinations",
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Style = Resource<Style>("TitleLabel"),
			Margin = new Thickness(0)
		});
		var addButton = new Button { Text = "Add", HorizontalOptions = LayoutOptions.End };
		addButton.SetBinding(Button.CommandProperty, "AddMyJourneysCommand");
		titleView.Children.Add(addButton);
		Shell.SetTitleView(this, titleView);

		var scrollView = new ScrollView
		{
			Orientation = ScrollOrientation.Vertical,
			Padding = new Thickness(10, 40)
		};
		var content = new VerticalStackLayout
		{
			HorizontalOptions = isTablet ? LayoutOptions.Center : LayoutOptions.Fill,
			MaximumWidthRequest = isTablet ? 500 : double.PositiveInfinity
		};

		var journeysBorder = new Border
		{
			StrokeThickness = 0,
			Margin = new Thickness(0),
			VerticalOptions = LayoutOptions.Start,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
			Padding = new Thickness(0, 10)
		};
		journeysBorder.SetAppThemeColor(BackgroundColorProperty, Resource<Color>("White"), Resource<Color>("DarkBox"));

		var journeysLayout = new VerticalStackLayout
		{
			VerticalOptions = LayoutOptions.Start,
			HorizontalOptions = LayoutOptions.Fill
		};
		journeysLayout.SetBinding(BindableLayout.ItemsSourceProperty, "MyJourneys");

		var journeyTemplate = new DataTemplate();
		journeyTemplate.LoadTemplate = new JourneyItemTemplateLoader
		{
			root = this
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(journeysLayout, journeyTemplate);

		var emptyJourneysTemplate = new DataTemplate();
		emptyJourneysTemplate.LoadTemplate = new EmptyJourneysTemplateLoader
		{
			root = this
		}.LoadDataTemplate;
		BindableLayout.SetEmptyViewTemplate(journeysLayout, emptyJourneysTemplate);

		journeysBorder.Content = journeysLayout;
		content.Children.Add(journeysBorder);

		var swipeHintLabel = new Label
		{
			Margin = new Thickness(10, 15),
			Text = "Swipe to delete destinations.",
			HorizontalTextAlignment = TextAlignment.Center
		};
		swipeHintLabel.SetAppThemeColor(Label.TextColorProperty, Resource<Color>("Gray600"), Resource<Color>("Gray400"));
		swipeHintLabel.SetBinding(IsVisibleProperty, new Binding("MyJourneys", converter: new IsListNotNullOrEmptyConverter()));
		content.Children.Add(swipeHintLabel);

		var enableAlertsBorder = new Border
		{
			Stroke = Brush.Transparent,
			StrokeThickness = 1,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
			Margin = new Thickness(0, 10),
			Padding = new Thickness(10, 6)
		};
		enableAlertsBorder.SetAppThemeColor(BackgroundColorProperty, Resource<Color>("White"), Resource<Color>("DarkBox"));
		enableAlertsBorder.SetBinding(IsVisibleProperty, new Binding("HasNotificationPermission", converter: new InvertedBoolConverter()));
		var enableAlertsTap = new TapGestureRecognizer();
		enableAlertsTap.SetBinding(TapGestureRecognizer.CommandProperty, "EnableAlertsCommand");
		enableAlertsBorder.GestureRecognizers.Add(enableAlertsTap);

		var enableAlertsGrid = new Grid
		{
			Padding = new Thickness(0),
			Margin = new Thickness(0),
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(60)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(35))
			}
		};

		var bellIcon = new Image
		{
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(7, 14),
			Source = new FontImageSource
			{
				Glyph = "\uF0F3",
				FontFamily = "fa-light",
				Size = 40,
				Color = Resource<Color>("Gray400")
			}
		};
		enableAlertsGrid.Add(bellIcon, 0, 0);

		var enableAlertsLabel = new Label
		{
			Text = "Enable alerts to be notified of incidents that may affect your regular journeys.",
			MaxLines = 3,
			Margin = new Thickness(0, 10),
			VerticalOptions = LayoutOptions.Center,
			VerticalTextAlignment = TextAlignment.Center,
			FontSize = 16,
			FontFamily = "SailecBold"
		};
		enableAlertsGrid.Add(enableAlertsLabel, 1, 0);

		var chevronImage = new Image
		{
			Aspect = Aspect.AspectFit,
			Margin = new Thickness(20, 21, 0, 21),
			HorizontalOptions = LayoutOptions.Start
		};
		chevronImage.SetAppTheme<ImageSource>(Image.SourceProperty, "right_chevron", "right_chevron_white");
		enableAlertsGrid.Add(chevronImage, 2, 0);

		enableAlertsBorder.Content = enableAlertsGrid;
		content.Children.Add(enableAlertsBorder);

		var alertsLoadingIndicator = new ActivityIndicator { Margin = new Thickness(0, 20) };
		alertsLoadingIndicator.SetBinding(IsVisibleProperty, "IsLoadingAlerts");
		alertsLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingAlerts");
		content.Children.Add(alertsLoadingIndicator);

		var alertsInfoLabel = new Label
		{
			Text = "Once you have set your home and work stations, you can enter your usual travel times and days. You'll receive personalised alerts of any service changes that could impact your journey. ",
			Margin = new Thickness(10, 15)
		};
		alertsInfoLabel.SetAppThemeColor(Label.TextColorProperty, Resource<Color>("Gray600"), Resource<Color>("Gray400"));
		content.Children.Add(alertsInfoLabel);

		var alertsLayout = new VerticalStackLayout();
		alertsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Alerts");
		var alertTemplate = new DataTemplate();
		alertTemplate.LoadTemplate = new AlertItemTemplateLoader
		{
			root = this
		}.LoadDataTemplate;
		BindableLayout.SetItemTemplate(alertsLayout, alertTemplate);
		content.Children.Add(alertsLayout);

		scrollView.Content = content;
		Content = scrollView;
	}

	/// <summary>
	/// Unlike FindResource, a missing key throws here instead of giving null.
	/// </summary>
	private static T Resource<T>(string key) => (T)Application.Current!.Resources[key];

	// The empty view of the destinations list.
	private class EmptyJourneysTemplateLoader { public EditMyJourneysPage root; public object LoadDataTemplate() => new Label { Text = "Add your regular destinations to see immediate journey times from the nearest station.", Margin = new Thickness(20, 0) }; }
}
