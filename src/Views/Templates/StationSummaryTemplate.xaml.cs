/*
 * Code-behind for a reusable MAUI content view whose layout is declared in XAML.
 */
namespace WeltaTix.Views.Templates;
public partial class StationSummaryTemplate : global::Microsoft.Maui.Controls.ContentView {
    public StationSummaryTemplate() {
        // Builds the XAML-declared elements; named children are null until this runs.
        InitializeComponent();
    }
}
