using WeltaTix.ViewModels;

namespace WeltaTix.Views.Templates.JourneyPlanner;

public partial class RecentJourneyTemplate : ContentView
{
    public RecentJourneyTemplate()
    {
        InitializeComponent();
    }
}
