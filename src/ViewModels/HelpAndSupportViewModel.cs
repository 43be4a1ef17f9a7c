/*
 * Holds a fixed list of two help entries. Each entry pairs a label with a command that passes its
 * page name to GoToPage.
 */
using System.Windows.Input;
using WeltaTix.Views;
using WeltaTix.Views.Intro;

namespace WeltaTix.ViewModels;

public class HelpAndSupportViewModel : BaseViewModel
{
    public List<HelpAndSupportItem> Items { get; }

    public HelpAndSupportViewModel()
    {
        Items =
        [
            new HelpAndSupportItem
            {
                Label = "Report a Problem",
                Selected = new Command(async () => await GoToPage(nameof(ReportAProblemPage)))
            },
            new HelpAndSupportItem
            {
                Label = "App Introduction",
                Selected = new Command(async () => await GoToPage(nameof(Welcome1Page)))
            }
        ];
    }
}

/// <summary>
/// A row in the help list: the text to show and the command to run when the row is chosen.
/// </summary>
public class HelpAndSupportItem
{
    public string Label { get; set; }
    public ICommand Selected { get; set; }
}
