/*
 * Plans outgoing journeys from the query, and for a return also the reverse journeys, into two
 * collections. Each direction keeps its own search time and its own error message. The Earlier and
 * Later commands move that time by an hour and reload only that direction. Load clears the list,
 * calls the planner and returns any message to show, and Error merges the two messages. Tapping an
 * option opens its details, with the stations swapped when it comes from the return list.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.Views;

namespace WeltaTix.ViewModels;

public class JourneyOptionsViewModel : BaseViewModel, IQueryAttributable
{
    private readonly JourneyPlannerService journeyPlannerService;

    private Station from;
    private Station to;
    private bool isReturn;
    private bool isDeparture;
    private DateTime outgoingDate;
    private DateTime returnDate;
    private string outgoingError;
    private string returnError;
    /// <summary>
    /// Holds the tuple of the last query that was applied, so that a repeat of it can be
    /// recognised.
    /// </summary>
    private object query;

    public Station From { get => from; set => SetProperty(ref from, value); }
    public Station To { get => to; set => SetProperty(ref to, value); }
    public bool IsReturn { get => isReturn; set => SetProperty(ref isReturn, value); }
    /// <summary>
    /// Merges the non-empty messages and drops duplicates. If both directions fail, the shared
    /// error text appears once rather than twice.
    /// </summary>
    public string Error => string.Join("\n", new[] { outgoingError, returnError }.Where(e => !string.IsNullOrEmpty(e)).Distinct());

    public ObservableCollection<JourneyOptionModel> JourneyOptions { get; } = new();
    public ObservableCollection<JourneyOptionModel> ReturnJourneyOptions { get; } = new();

    public ICommand LoadEarlierCommand { get; }
    public ICommand LoadLaterCommand { get; }
    public ICommand LoadReturnEarlierCommand { get; }
    public ICommand LoadReturnLaterCommand { get; }
    public ICommand JourneyOptionDetailsCommand { get; }

    public JourneyOptionsViewModel(JourneyPlannerService journeyPlannerService)
    {
        this.journeyPlannerService = journeyPlannerService;

        // Each press moves the search by another hour from the current time. For example, 09:00
        // becomes 08:00, then 07:00, and only the outgoing list reloads.
        LoadEarlierCommand = new Command(async () => { outgoingDate = outgoingDate.AddHours(-1); await LoadOutgoing(); });
        LoadLaterCommand = new Command(async () => { outgoingDate = outgoingDate.AddHours(1); await LoadOutgoing(); });
        LoadReturnEarlierCommand = new Command(async () => { returnDate = returnDate.AddHours(-1); await LoadReturn(); });
        LoadReturnLaterCommand = new Command(async () => { returnDate = returnDate.AddHours(1); await LoadReturn(); });
        JourneyOptionDetailsCommand = new Command<JourneyOptionModel>(OnJourneyOptionDetails);
    }

    /// <summary>
    /// The "From" key gates the whole method. The other five keys are cast without checks, so they
    /// must come with it.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (!query.ContainsKey("From"))
        {
            return;
        }

        // Shell gives the same query again on the way back from the details: keep what is shown.
        var key = (query["From"], query["To"], query["OutgoingDate"], query["ReturnDate"], query["IsReturn"], query["IsDeparture"]);
        // The tuple compares each element with Equals. The field starts null, so the first query
        // always loads, and a repeat with the same values skips the reload.
        if (key.Equals(this.query))
        {
            return;
        }
        this.query = key;

        From = (Station)query["From"];
        To = (Station)query["To"];
        outgoingDate = (DateTime)query["OutgoingDate"];
        returnDate = (DateTime)query["ReturnDate"];
        IsReturn = (bool)query["IsReturn"];
        // This flag is passed to the planner on every search in both directions.
        isDeparture = (bool)query["IsDeparture"];

        // The return search starts only after the outgoing one has finished.
        await LoadOutgoing();
        if (IsReturn)
        {
            await LoadReturn();
        }
    }

    private async Task LoadOutgoing()
    {
        outgoingError = await Load(JourneyOptions, From, To, outgoingDate);
        OnPropertyChanged(nameof(Error));
    }

    private async Task LoadReturn()
    {
        // Origin and destination are swapped for the return leg: it runs from To to From.
        returnError = await Load(ReturnJourneyOptions, To, From, returnDate);
        OnPropertyChanged(nameof(Error));
    }

    /// <summary>Fills options with the plan's journeys; returns the message to show, if any.</summary>
    private async Task<string> Load(ObservableCollection<JourneyOptionModel> options, Station origin, Station destination, DateTime time)
    {
        SetBusyStatus(true);
        // The list is cleared before the request, so a failed search shows an empty list together
        // with its message.
        options.Clear();
        try
        {
            var plan = await journeyPlannerService.GetJourneyPlanner(origin.CrsCode, destination.CrsCode, time, isDeparture);
            foreach (var option in plan.Journeys)
            {
                options.Add(option);
            }
            // When there is no switch-off, the result is null, which clears any earlier error for
            // this direction.
            return plan.IncludesSwitchOff ? plan.SwitchOffMessage : null;
        }
        catch (Exception)
        {
            // Every exception becomes the same message, and none of them is reported.
            return "There was an error planning your journey. Please try again.";
        }
        finally
        {
            SetBusyStatus(false);
        }
    }

    private async void OnJourneyOptionDetails(JourneyOptionModel option)
    {
        // An option found in the outgoing list keeps From and To as they are. An option that is
        // not found is treated as a return option, and the stations are swapped.
        var outgoing = JourneyOptions.Contains(option);
        await GoToPage(nameof(JourneyOptionsDetailsPage), new Dictionary<string, object>
        {
            { "JourneyOption", option },
            { "From", outgoing ? From : To },
            { "To", outgoing ? To : From }
        });
    }
}
