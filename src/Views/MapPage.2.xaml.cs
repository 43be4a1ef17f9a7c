using WeltaTix.Models;
using WeltaTix.Services;
using WeltaTix.ViewModels;
using WeltaTix.Views.Templates;
using Microsoft.Maui.Controls.Maps;

namespace WeltaTix.Views;

public partial class MapPage : ContentPage
{
    /// <summary>
    /// Shared by every MapPage; each item gets a fresh LiveDeparturesTemplate.
    /// </summary>
    private static readonly DataTemplate LiveDeparturesItemTemplate = new DataTemplate(() => new LiveDeparturesTemplate());
}
