/*
 * Receives a journey option and its two stations from the navigation query. It fills in the
 * option's fare savings through JourneyPlannerService before exposing the option.
 */
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;

namespace WeltaTix.ViewModels;

public class JourneyOptionsDetailsViewModel : BaseViewModel, IQueryAttributable
{
    private readonly JourneyPlannerService journeyPlannerService;

    private JourneyOptionModel journeyOption;
    private Station from;
    private Station to;

    public JourneyOptionModel JourneyOption { get => journeyOption; set => SetProperty(ref journeyOption, value); }
    public Station From { get => from; set => SetProperty(ref from, value); }
    public Station To { get => to; set => SetProperty(ref to, value); }

    public JourneyOptionsDetailsViewModel(JourneyPlannerService journeyPlannerService)
    {
        this.journeyPlannerService = journeyPlannerService;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // A query without "JourneyOption" is ignored and the previous values are kept. When the
        // key is present, "From" and "To" are cast without a check, so they must come with it.
        if (!query.ContainsKey("JourneyOption"))
        {
            return;
        }

        var option = (JourneyOptionModel)query["JourneyOption"];
        // Savings are filled in before JourneyOption is set, so the first change notification
        // already carries them.
        journeyPlannerService.PopulateFareSavings(option);

        From = (Station)query["From"];
        To = (Station)query["To"];
        JourneyOption = option;
    }
}
