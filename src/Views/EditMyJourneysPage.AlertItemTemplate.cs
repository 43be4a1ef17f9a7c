/*
 * Builds, in code, the card for each entry of the alerts list: a journey row with the start and
 * end destinations either side of an arrow, a row of two time pickers, and a strip of seven
 * weekday toggles. Every binding path is relative, so it resolves against the alert item the card
 * is bound to. The day toggles take their colour from that item's OnMon to OnSun values and send
 * their day flag to its DayTapped command. AlertItemTemplateLoader calls CreateAlertItemView on
 * each load, so each item gets its own view tree, with resources looked up through the page's
 * FindResource.
 */
using System;

using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using WeltaTix.ViewModels;
using WeltaTix.Models;
using WeltaTix.Controls;


namespace WeltaTix.Views;

public partial class EditMyJourneysPage : ContentPage
{
    // An alert card of the alerts list.
    private class AlertItemTemplateLoader { public EditMyJourneysPage root; public object LoadDataTemplate() => root.CreateAlertItemView(); }

    private View CreateAlertItemView()
    {
        var journeyGrid = new Grid
        {
            Padding = new Thickness(10, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(journeyGrid, 0);

        // The two Auto endpoint columns size to their contents and the Star column between them
        // takes what is left, so the arrow sits centred in the gap.
        journeyGrid.Children.Add(CreateEndpointView("StartDestination", "StartStation", 0));

        var arrow = new Image
        {
            Margin = new Thickness(10, 0),
            Source = ImageSource.FromFile("arrow"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit
        };
        Grid.SetColumn(arrow, 1);
        journeyGrid.Children.Add(arrow);

        journeyGrid.Children.Add(CreateEndpointView("EndDestination", "EndStation", 2));

        var timeLayout = new HorizontalStackLayout();
        timeLayout.Children.Add(CreateCaptionLabel("Between"));
        timeLayout.Children.Add(CreateTimePicker("StartTime"));
        timeLayout.Children.Add(CreateCaptionLabel("and"));
        timeLayout.Children.Add(CreateTimePicker("EndTime"));

        // A negative column spacing overlaps neighbouring day cells by two units, so the seven
        // borders join into one strip with no gap.
        var daysGrid = new Grid
        {
            Margin = new Thickness(10, 0),
            ColumnSpacing = -2
        };
        for (int column = 0; column < 7; column++)
            daysGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        // Each day flag is a distinct power of two, from Mon 64 down to Sun 1, so any set of days
        // gives a unique sum, e.g. Mon and Fri give 68. Only the outer ends are rounded: (5,0,5,0)
        // rounds Monday's top-left and bottom-left corners, and Sunday's (0,5,0,5) mirrors it on
        // the right.
        daysGrid.Children.Add(CreateDayButton("Mon", "OnMon", "64", 0, new CornerRadius(5, 0, 5, 0)));
        daysGrid.Children.Add(CreateDayButton("Tue", "OnTue", "32", 1));
        daysGrid.Children.Add(CreateDayButton("Wed", "OnWed", "16", 2));
        daysGrid.Children.Add(CreateDayButton("Thu", "OnThu", "8", 3));
        daysGrid.Children.Add(CreateDayButton("Fri", "OnFri", "4", 4));
        daysGrid.Children.Add(CreateDayButton("Sat", "OnSat", "2", 5));
        daysGrid.Children.Add(CreateDayButton("Sun", "OnSun", "1", 6, new CornerRadius(0, 5, 0, 5)));

        var content = new VerticalStackLayout();
        content.Children.Add(journeyGrid);
        content.Children.Add(timeLayout);
        content.Children.Add(daysGrid);

        var card = new Border
        {
            StrokeThickness = 0,
            Margin = new Thickness(0, 0, 0, 10),
            VerticalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) },
            Padding = new Thickness(10, 20),
            Content = content
        };
        // The light theme gets White and the dark theme DarkBox; a missing key gives null from
        // FindResource.
        card.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("White"), FindResource("DarkBox"));

        return card;
    }

    private HorizontalStackLayout CreateEndpointView(string destinationPath, string stationPath, int column)
    {
        var icon = new Image { Margin = new Thickness(8) };
        AutomationProperties.SetExcludedWithChildren(icon, true);
        // The direct cast lets a missing converter through as null, which binds the raw Type
        // value, but it throws if the key holds something that is not an IValueConverter.
        icon.SetBinding(Image.SourceProperty, new Binding(destinationPath + ".Type", converter: (IValueConverter)FindResource("DestinationNameToIconConverter")));

        var nameLabel = new Label
        {
            FontSize = 18,
            FontFamily = "SailecBold",
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 0)
        };
        // The path is built from the argument, e.g. "StartDestination" gives
        // "StartDestination.Name".
        nameLabel.SetBinding(Label.TextProperty, destinationPath + ".Name");

        // Long station names are cut with an ellipsis once the label reaches 100 units wide.
        var stationLabel = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            MaximumWidthRequest = 100,
            FontSize = 16,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 0)
        };
        stationLabel.SetBinding(Label.TextProperty, stationPath + ".Name");

        var labels = new VerticalStackLayout();
        labels.Children.Add(nameLabel);
        labels.Children.Add(stationLabel);

        var endpoint = new HorizontalStackLayout();
        Grid.SetColumn(endpoint, column);
        endpoint.Children.Add(icon);
        endpoint.Children.Add(labels);
        return endpoint;
    }

    private static Label CreateCaptionLabel(string text)
    {
        var label = new Label
        {
            Text = text,
            FontFamily = "Sailec",
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Padding = new Thickness(10, 0)
        };
        Grid.SetRow(label, 1);
        return label;
    }

    private static BorderlessTimePicker CreateTimePicker(string timePath)
    {
        var picker = new BorderlessTimePicker
        {
            BackgroundColor = Colors.Transparent,
            FontFamily = "Sailec",
            Margin = new Thickness(5, 8)
        };
        Grid.SetRow(picker, 1);
        Grid.SetColumn(picker, 1);
        // TimePicker.Time binds two-way by default, so a picked time is written back to the item's
        // StartTime or EndTime.
        picker.SetBinding(TimePicker.TimeProperty, timePath);
        return picker;
    }

    private Border CreateDayButton(string text, string dayProperty, string dayFlag, int column, CornerRadius? cornerRadius = null)
    {
        var dayBorder = new Border { Padding = new Thickness(0, 12) };
        Grid.SetColumn(dayBorder, column);

        // Each button gets its own converter, which turns the day's bool into the Primary fill
        // when set and transparent when not.
        var converter = new BoolToObjectConverter
        {
            TrueObject = FindResource("Primary"),
            FalseObject = Colors.Transparent
        };
        dayBorder.SetBinding(VisualElement.BackgroundProperty, new Binding(dayProperty, converter: converter));

        if (cornerRadius.HasValue)
            dayBorder.StrokeShape = new RoundRectangle { CornerRadius = cornerRadius.Value };

        // The command parameter is the flag as a string, not a number: tapping Wed passes "16" to
        // the item's DayTapped command.
        var tap = new TapGestureRecognizer { CommandParameter = dayFlag };
        tap.SetBinding(TapGestureRecognizer.CommandProperty, "DayTapped");
        dayBorder.GestureRecognizers.Add(tap);

        dayBorder.Content = new Label
        {
            Text = text,
            HorizontalTextAlignment = TextAlignment.Center
        };
        return dayBorder;
    }
}
