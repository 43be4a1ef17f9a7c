/*
 * Code-behind for a XAML content view whose constructor loads the view's markup.
 */
namespace WeltaTix.Views.Intro;

public partial class WelcomeTemplate : ContentView
{
    public WelcomeTemplate()
    {
        InitializeComponent();
    }
}
