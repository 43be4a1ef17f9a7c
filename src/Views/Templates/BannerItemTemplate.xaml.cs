using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace WeltaTix.Views.Templates
{
    /// <summary>
    /// Template for items displayed
    /// on the MainPage
    /// </summary>
    /// <remarks>
    /// Represents both news banners and modals that the user
    /// can pop up
    /// </remarks>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerItemTemplate : ContentView
    {
        private bool isPopup;
        public bool IsPopup
        {
            get {
                return this.isPopup;
            }
            set
            {
                this.isPopup = value;
                if (this.isPopup)
                {
                    this.description.MaxLines = -1;
                }
                else
                {
                    this.description.MaxLines = 3;
                }
            }
        }
        public BannerItemTemplate()
        {
            InitializeComponent();
        }
    }
}
