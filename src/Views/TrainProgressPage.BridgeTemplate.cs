/*
 * Supplies the train progress page's bridge view through a single reusable DataTemplate.
 */
using WeltaTix.Models;
using WeltaTix.ViewModels;
using WeltaTix.Views.Templates.TrainProgress;

using Microsoft.Maui.Controls;
namespace WeltaTix.Views;
public partial class TrainProgressPage : ContentPage, IPopupPage
{
    private readonly DataTemplate bridgeTemplate = new DataTemplate(() => new TrainProgressBridgeTemplate());

    /// <summary>
    /// Each call runs the template's factory, returning a new, unshared bridge view instance.
    /// </summary>
    private object LoadTrainProgressBridgeTemplate() => bridgeTemplate.CreateContent();
}
