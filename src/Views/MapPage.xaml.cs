using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls.Maps;
using WeltaTix.Extensions;
using WeltaTix.ViewModels;

namespace WeltaTix.Views;

public partial class MapPage
{
    public MapPage(MapViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
    
    private void OnMapClicked(object sender, MapClickedEventArgs e)
    {
        ((MapViewModel)BindingContext).ChangeSelectionCommand.Execute(null);
    }
}
