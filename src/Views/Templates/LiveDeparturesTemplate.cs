/*
 * Reusable MAUI content view whose layout is built during construction.
 */
using Microsoft.Maui.Controls;
namespace WeltaTix.Views.Templates {
    public partial class LiveDeparturesTemplate : global::Microsoft.Maui.Controls.ContentView {
        
        public LiveDeparturesTemplate() {
            // Child controls exist only after this call returns.
            this.InitializeComponent();
        }
    }
}
