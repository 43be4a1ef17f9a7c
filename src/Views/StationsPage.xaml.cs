/*
 * Builds the stations page in code: a search bar sits above a scroll view that shows either search
 * results or the Recent, Nearest and A-Z sections, switched on whether SearchResults is null. Each
 * row comes from an item template holding the page, so tapping a row reaches the view model's
 * SelectionChanged command. ChooseStation reuses the same page as a modal picker by setting
 * IsModal and OnStationSelected before pushing it. OnAppearing reads IsModal, so both must be set
 * before the page is shown.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.DependencyInjection;
using WeltaTix.Converters;
using WeltaTix.Models.Data;
using WeltaTix.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using iOSSpecific = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace WeltaTix.Views
{
    public partial class StationsPage : ContentPage
    {
        private SearchBar searchBar;
        private ScrollView scrollView;

        /// <summary>
        /// InitializeComponent builds the controls and their bindings first; those bindings resolve
        /// once BindingContext is assigned at the end.
        /// </summary>
        public StationsPage(StationsViewModel viewModel)
        {
            InitializeComponent();

            iOSSpecific.Page.SetUseSafeArea(this, false);
            iOSSpecific.NavigationPage.SetIsNavigationBarTranslucent(this, true);
            iOSSpecific.NavigationPage.SetHideNavigationBarSeparator(this, true);
            iOSSpecific.NavigationPage.SetPrefersLargeTitles(this, true);
            iOSSpecific.Page.SetModalPresentationStyle(On<iOS>(), iOSSpecific.UIModalPresentationStyle.FormSheet);
            BindingContext = viewModel;
        }

        /// <summary>
        /// Opens the stations list modally as a picker; the chosen station, or null when it is closed.
        /// </summary>
        public static async Task<Station> ChooseStation()
        {
            var chosen = new TaskCompletionSource<Station>();
            var page = Ioc.Default.GetService<StationsPage>();
            // The cast relies on the constructor having set a StationsViewModel as BindingContext.
            var viewModel = (StationsViewModel)page.BindingContext;
            viewModel.IsModal = true;
            // TrySetResult lets only the first selection complete the task; later calls return
            // false instead of throwing.
            viewModel.OnStationSelected = station => chosen.TrySetResult(station);
            // Wrapping the page in a NavigationPage gives it a navigation bar for the title view
            // and the Close toolbar item.
            await Shell.Current.Navigation.PushModalAsync(new NavigationPage(page));
            return await chosen.Task;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = (StationsViewModel)BindingContext;
            // IsModal is set by ChooseStation before the push, so it is already true here for the
            // picker.
            if (!viewModel.IsModal)
            {
                // Close belongs to the picker; the page in the shell has nothing to close.
                ToolbarItems.Clear();
            }
            // Data is reloaded each time the page appears, not only on first creation.
            await viewModel.LoadData();
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lists matches as the text changes; cleared text brings back the station lists.
            searchBar.SearchCommand?.Execute(e.NewTextValue);
        }

        /// <summary>
        /// SearchResults drives both lists with opposite converters, so non-null results show the
        /// results list and null shows the sections. Each template gets root = this so rows can
        /// bind to the page.
        /// </summary>
        private void InitializeComponent()
        {
            Shell.SetNavBarHasShadow(this, false);
            Title = "Stations";
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindResource<Color>("Primary"), FindResource<Color>("PrimaryDark"));

            var titleLabel = new Label
            {
                Margin = new Thickness(30, 10, 0, 0),
                Text = "Stations",
                Style = FindResource<Style>("TitleLabel")
            };
            var titleView = new StackLayout();
            titleView.Children.Add(titleLabel);
            NavigationPage.SetTitleView(this, titleView);

            var closeItem = new ToolbarItem { Text = "Close" };
            closeItem.SetAppTheme<ImageSource>(MenuItem.IconImageSourceProperty, "close_black", "close_white");
            closeItem.SetBinding(MenuItem.CommandProperty, "CloseCommand");
            ToolbarItems.Add(closeItem);

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star))
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindResource<Color>("Gray10"), FindResource<Color>("Black"));

            searchBar = new SearchBar { StyleId = "searchBar", Placeholder = "Search" };
            searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "PerformSearch");
            searchBar.TextChanged += searchBar_TextChanged;
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            grid.Children.Add(searchBar);

            scrollView = new ScrollView { StyleId = "scrollView" };
            Grid.SetRow(scrollView, 1);

            var contentLayout = new StackLayout { Padding = new Thickness(20, 0) };

            var searchResultsLayout = new StackLayout();
            searchResultsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SearchResults");
            searchResultsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchResults", converter: new IsNotNullConverter()));
            BindableLayout.SetItemTemplate(searchResultsLayout, new DataTemplate(new SearchResultItemTemplate { root = this }.LoadDataTemplate));
            contentLayout.Children.Add(searchResultsLayout);

            var stationsLayout = new StackLayout();
            stationsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchResults", converter: new IsNullConverter()));
            stationsLayout.Children.Add(CreateStationSection("Recent", "RecentStations", new RecentStationItemTemplate { root = this }.LoadDataTemplate));
            stationsLayout.Children.Add(CreateStationSection("Nearest", "NearestStations", new NearestStationItemTemplate { root = this }.LoadDataTemplate));
            stationsLayout.Children.Add(CreateStationSection("A-Z", "AllStations", new StationItemTemplate { root = this }.LoadDataTemplate));
            contentLayout.Children.Add(stationsLayout);

            scrollView.Content = contentLayout;
            grid.Children.Add(scrollView);

            Content = grid;
        }

        private static StackLayout CreateStationSection(string title, string itemsPath, Func<object> loadItemTemplate)
        {
            var section = new StackLayout();
            // A section hides itself through IsListNotNullOrEmptyConverter bound to the same path
            // as its items.
            section.SetBinding(VisualElement.IsVisibleProperty, new Binding(itemsPath, converter: new IsListNotNullOrEmptyConverter()));

            var header = new Border
            {
                StrokeThickness = 0,
                Padding = new Thickness(6),
                Content = new Label
                {
                    Text = title,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold
                }
            };
            header.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindResource<Color>("Gray10"), FindResource<Color>("Black"));
            section.Children.Add(header);

            var items = new StackLayout();
            items.SetBinding(BindableLayout.ItemsSourceProperty, itemsPath);
            // The DataTemplate calls the loader for every item, so each row gets its own controls.
            BindableLayout.SetItemTemplate(items, new DataTemplate(loadItemTemplate));
            section.Children.Add(items);

            return section;
        }

        /// <summary>
        /// Returns default when there is no application, the key is missing or the value is another
        /// type; for Color or Style that is null.
        /// </summary>
        private static T FindResource<T>(string key)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is T typed)
            {
                return typed;
            }

            return default;
        }
    }

    /// <summary>
    /// A station row of the lists; tapping it chooses the station.
    /// </summary>
    public class StationItemTemplate
    {
        public StationsPage root;
        /// <summary>
        /// Only NearestStationItemTemplate overrides this to add the distance column.
        /// </summary>
        protected virtual bool showDistance => false;

        public object LoadDataTemplate()
        {
            var row = new Grid { Padding = new Thickness(6, 12), ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)) };
            var name = new Label { FontSize = 16, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            row.Children.Add(name);
            if (showDistance)
            {
                var distance = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };
                distance.SetBinding(Label.TextProperty, new Binding("DistanceFromCurrentLocation", converter: new DistanceConverter()));
                Grid.SetColumn(distance, 1);
                row.Children.Add(distance);
            }
            var tap = new TapGestureRecognizer();
            // A row's BindingContext is its station, so the command is reached through the page's
            // BindingContext, and "." passes the station itself as the parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectionChanged", source: root));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            row.GestureRecognizers.Add(tap);
            return row;
        }
    }

    public class SearchResultItemTemplate : StationItemTemplate { }

    public class RecentStationItemTemplate : StationItemTemplate { }

    public class NearestStationItemTemplate : StationItemTemplate { protected override bool showDistance => true; }
}
