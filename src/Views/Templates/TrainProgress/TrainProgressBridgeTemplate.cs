namespace WeltaTix.Views.Templates.TrainProgress;

/// <summary>
/// The river tunnel between two calling points (a TunnelModel): the line in the tunnel's colour and its name.
/// </summary>
public class TrainProgressBridgeTemplate : ContentView
{
    public TrainProgressBridgeTemplate()
    {
        var line = new BoxView { WidthRequest = 15, VerticalOptions = LayoutOptions.Fill };
        line.SetBinding(BoxView.ColorProperty, "LineColor");
        var name = new Label { FontFamily = "SailecBold", FontSize = 16, Margin = new Thickness(10, 15), VerticalOptions = LayoutOptions.Center };
        name.SetBinding(Label.TextProperty, "Name");

        var grid = new Grid { Margin = new Thickness(15, 0), ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(50), new ColumnDefinition(GridLength.Star)) };
        grid.Add(line, 0);
        grid.Add(name, 1);
        Content = grid;
    }
}
