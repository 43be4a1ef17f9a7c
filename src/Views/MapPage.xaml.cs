/*
 * Shows a map whose pins are stations and whose line sections are stacked polylines, plus a bottom
 * sheet for the selected station's departures. The constructor wires the view model both ways: the
 * view model moves the map through UpdateMapLocation, while region changes, line status updates
 * and selection changes flow back into drawing and sheet movement. OnAppearing reloads data on
 * every appearance but calls MapLoaded once, guarded by mapLoaded.
 */
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class MapPage : ContentPage
{
    // How much of the station sheet shows while it is collapsed: the handle, the summary and Earlier/Later.
    private const double CollapsedSheetHeight = 300;

    private readonly MapViewModel viewModel;
    private bool mapLoaded;
    private bool sheetExpanded;

    public MapPage(MapViewModel viewModel)
    {
        BindingContext = this.viewModel = viewModel;
        InitializeComponent();

        AppShell.StoreCurrentRoute();

        scrollFooterBg.IsVisible = false;

        viewModel.UpdateMapLocation = (location, distance) =>
            map.MoveToRegion(MapSpan.FromCenterAndRadius(location, distance ?? Distance.FromKilometers(1)));

        map.PropertyChanged += (s, e) =>
        {
            // Null regions are skipped, so MapViewChanged only ever receives a real region.
            if (e.PropertyName == nameof(map.VisibleRegion) && map.VisibleRegion != null)
                viewModel.MapViewChanged(map.VisibleRegion);
        };

        // Drawing is queued onto the main thread because map elements belong to the UI.
        viewModel.LineStatusViewModel.UpdatedStatus += (s, e) => MainThread.BeginInvokeOnMainThread(DrawLineSections);

        viewModel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(MapViewModel.IsStationSelected))
                MoveSheet();
        };

        DeparturesPage.SlideOnEarlierAndLater(viewModel, departuresList);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await viewModel.LoadData();

        if (!mapLoaded)
        {
            mapLoaded = true;
            await viewModel.MapLoaded();
        }
    }

    /// <summary>
    /// Each line section is three polylines, widest first: the status colour, a spacer, and the line colour.
    /// </summary>
    private void DrawLineSections()
    {
        foreach (MapLineSection section in viewModel.LineStatusViewModel.MapSections)
        {
            // A null StatusLine marks a section not yet drawn, so its polylines are created and
            // added once; later status updates only recolour the status line.
            if (section.StatusLine == null)
            {
                section.StatusLine = CreateLine(section, section.StatusColor, 16);
                section.Spacer = CreateLine(section, Colors.White, 10);
                section.ForegroundLine = CreateLine(section, section.Color, 6);
                map.MapElements.Add(section.StatusLine);
                map.MapElements.Add(section.Spacer);
                map.MapElements.Add(section.ForegroundLine);
            }

            section.StatusLine.StrokeColor = section.StatusColor;
        }
    }

    private static Polyline CreateLine(MapLineSection section, Color color, float width)
    {
        var line = new Polyline { StrokeColor = color, StrokeWidth = width };
        foreach (MapLocation location in section.Locations)
        {
            line.Geopath.Add(new Location(location.Latitude, location.Longitude));
        }
        return line;
    }

    private void Pin_MarkerClicked(object sender, PinClickedEventArgs e)
    {
        if (((Pin)sender).BindingContext is Station station)
            viewModel.SetCurrentStation(station);
    }

    private void OnMapClicked(object sender, MapClickedEventArgs e)
    {
        viewModel.ChangeSelectionCommand.Execute(null);
    }

    private void Toggle_Tapped(object sender, TappedEventArgs e)
    {
        sheetExpanded = !sheetExpanded;
        toggleButton.Rotation = sheetExpanded ? 180 : 0;
        MoveSheet();
    }

    private void VerticalStackLayout_SizeChanged(object sender, EventArgs e)
    {
        // A change in content size recomputes the open and collapsed offsets, but only while a
        // station is selected.
        if (viewModel.IsStationSelected)
            MoveSheet();
    }

    /// <summary>
    /// Slides the station sheet to where the selection puts it: off the bottom when no station is
    /// selected, else collapsed or, after a tap on its handle, fully open.
    /// </summary>
    private async void MoveSheet()
    {
        var content = (View)((Border)stationScrollView.Content).Content;
        // Offsets are measured from the page top. Example: Height 800 and content 600 give open
        // 200 and collapsed max(200, 500) = 500, so 300 units show. Content shorter than 300 makes
        // collapsed equal open.
        var open = Math.Max(0, Height - content.Height);
        var collapsed = Math.Max(open, Height - CollapsedSheetHeight);

        if (!viewModel.IsStationSelected)
        {
            sheetExpanded = false;
            toggleButton.Rotation = 0;
            scrollFooterBg.IsVisible = false;
            // Moving down by at least 900 pushes the sheet off screen even when Height is small.
            // Visibility is then read again because the selection may change during the 250 ms
            // slide.
            await stationScrollView.TranslateTo(0, Math.Max(Height, 900), 250);
            stationScrollView.IsVisible = viewModel.IsStationSelected;
            return;
        }

        stationScrollView.IsVisible = true;
        scrollFooterBg.IsVisible = true;
        await stationScrollView.TranslateTo(0, sheetExpanded ? open : collapsed, 250);
    }
}
