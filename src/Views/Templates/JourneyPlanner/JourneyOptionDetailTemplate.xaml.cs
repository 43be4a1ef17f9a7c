/*
 * Code-behind for a view whose layout comes from its paired XAML.
 */
namespace WeltaTix.Views.Templates.JourneyPlanner;

public partial class JourneyOptionDetailTemplate : ContentView
{
    public JourneyOptionDetailTemplate()
    {
        // Without this call the view shows nothing.
        InitializeComponent();
    }
}
