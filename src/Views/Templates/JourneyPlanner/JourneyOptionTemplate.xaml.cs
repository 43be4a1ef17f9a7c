/*
 * Code-behind for a XAML content view; the constructor only loads its markup.
 */
using WeltaTix.ViewModels;

namespace WeltaTix.Views.Templates.JourneyPlanner;

public partial class JourneyOptionTemplate : ContentView
{
    public JourneyOptionTemplate()
    {
        InitializeComponent();
    }
}
