/*
 * Holds the alert banner passed in the navigation query data and closes its modal page on command.
 */
using System.Windows.Input;
using WeltaTix.Models;

namespace WeltaTix.ViewModels;

public class AlertViewModel : BaseViewModel, IQueryAttributable
{
    public ICommand CloseCommand { get; private set; }
    public AlertBannerModel BannerModel { get; private set; }

    public AlertViewModel()
    {
        CloseCommand = new Command(OnCloseExecuted);
    }

    private async void OnCloseExecuted(object obj)
    {
        await CloseModalPage();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query != null && query.Count > 0)
        {
            // The key matches the one AppShellViewModel puts in the alert page's parameters. A
            // non-empty query without that key makes the indexer throw.
            BannerModel = query["AlertBannerModel"] as AlertBannerModel;
        }
        OnPropertyChanged(nameof(BannerModel));
    }
}
