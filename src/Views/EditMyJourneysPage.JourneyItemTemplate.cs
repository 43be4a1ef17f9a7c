/*
 * Builds in code the item template for the page's list of journeys: each item is a swipe view
 * holding a four-column grid with a type icon, the item's name, its station name and a chevron.
 * The delete swipe action and the tap gesture both bind their commands on the ancestor
 * EditMyJourneysViewModel and pass the item itself as the parameter. Colours and the icon
 * converter come from FindResource, which looks in the page's resources before the application's.
 * JourneyItemTemplateLoader builds the template for a given page and returns one created item.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views
{
    public partial class EditMyJourneysPage : ContentPage
    {
        private DataTemplate CreateJourneyItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Finds the nearest ancestor whose BindingContext is an EditMyJourneysViewModel,
                // so the commands resolve on the page's view model while each item keeps its own
                // context.
                var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditMyJourneysViewModel));

                var swipeView = new SwipeView { HeightRequest = 50 };

                var deleteItem = new SwipeItem
                {
                    Text = "Delete",
                    BackgroundColor = Colors.Red
                };
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteItemCommand", source: viewModelSource));
                // "." binds the parameter to the item itself, so the delete command receives the
                // journey that was swiped.
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                swipeView.LeftItems = new SwipeItems { deleteItem };

                // Columns are a 50-unit icon, an auto-sized name, a star column taking the
                // remaining width for the station, and a 40-unit chevron.
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection(new RowDefinition(new GridLength(50))),
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(new GridLength(50)),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(40))),
                    HeightRequest = 50,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(6, 0)
                };
                // The light theme uses the "White" resource and the dark theme uses "DarkBox".
                grid.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("White"), FindResource("DarkBox"));

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("JourneySelectedCommand", source: viewModelSource));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var typeIcon = new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(10),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit
                };
                Grid.SetColumn(typeIcon, 0);
                // If the resource is missing or is not an IValueConverter, the as cast yields null
                // and the raw Type value is bound.
                typeIcon.SetBinding(Image.SourceProperty, new Binding("Type", converter: FindResource("DestinationNameToIconConverter") as IValueConverter));
                grid.Children.Add(typeIcon);

                var nameLabel = new Label
                {
                    FontSize = 15,
                    FontFamily = "Sailec",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                var stationLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                stationLabel.SetBinding(Label.TextProperty, new Binding("Station.Name"));
                Grid.SetColumn(stationLabel, 2);
                grid.Children.Add(stationLabel);

                var chevron = new Image
                {
                    Margin = new Thickness(10, 18, 0, 18),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(chevron, 3);
                chevron.SetAppTheme<ImageSource>(Image.SourceProperty, "right_chevron", "right_chevron_white");
                grid.Children.Add(chevron);

                swipeView.Content = grid;
                return swipeView;
            });
        }

        /// <summary>
        /// Looks in the page's Resources first, then the application's, and returns null when
        /// neither has the key rather than throwing.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        // A row of the destinations list.
        private class JourneyItemTemplateLoader { public EditMyJourneysPage root; public object LoadDataTemplate() => root.CreateJourneyItemTemplate().CreateContent(); }
    }
}
