/*
 * Shows one station's facilities as a scrolling list of text rows, on a page closed from its Close
 * toolbar item.
 */
using WeltaTix.Converters;
using WeltaTix.Models.Data;

namespace WeltaTix.Views;

/// <summary>
/// The facilities of one station, each with its text.
/// </summary>
public class FacilitiesPage : ContentPage
{
    public FacilitiesPage(Station station)
    {
        Title = "Facilities";
        BindingContext = station;

        var closeItem = new ToolbarItem { Text = "Close" };
        closeItem.Clicked += async (s, e) => await Navigation.PopModalAsync();
        ToolbarItems.Add(closeItem);

        var list = new VerticalStackLayout { Padding = new Thickness(20) };
        // The converter turns Station.Facilities into the item list, and each row binds "." so
        // that it shows the item itself as text.
        list.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(Station.Facilities), converter: new FacilityTypeToListConverter()));
        BindableLayout.SetItemTemplate(list, new DataTemplate(() =>
        {
            var label = new Label { FontSize = 16, Padding = new Thickness(0, 8) };
            label.SetBinding(Label.TextProperty, ".");
            return label;
        }));
        Content = new ScrollView { Content = list };
    }
}
