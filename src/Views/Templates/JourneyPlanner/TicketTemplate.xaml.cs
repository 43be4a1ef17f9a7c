/*
 * Backs the TicketTemplate content view, whose constructor loads its generated layout through
 * InitializeComponent.
 */
namespace WeltaTix.Views.Templates.JourneyPlanner
{
    public partial class TicketTemplate : global::Microsoft.Maui.Controls.ContentView
    {
        public TicketTemplate()
        {
            InitializeComponent();
        }
    }
}
