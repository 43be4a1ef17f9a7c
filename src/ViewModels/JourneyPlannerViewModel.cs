/*
 * Holds the state of a journey search form: origin and destination stations, an outgoing and an
 * optional return date-time, the single/return and departing/arriving choices, and a list of
 * recent journeys. Stations are filled by awaiting a station picker page, and each change
 * refreshes CanSubmit. A search checks the form, records it as a recent journey through the
 * planner service, logs an analytics event and navigates to the options page with the values.
 * Choosing a recent journey moves its dates forward and does the same, while LoadData fills
 * RecentJourneys from the service.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using WeltaTix.Extensions;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.Views;

namespace WeltaTix.ViewModels;

public class JourneyPlannerViewModel : BaseViewModel
{
    public Station From
    {
        get => from;
        set
        {
            SetProperty(ref from, value);
            // CanSubmit is computed rather than stored, so it has to be raised by hand whenever a
            // station changes.
            OnPropertyChanged("CanSubmit");
        }
    }
    public Station To
    {
        get => to;
        set
        {
            SetProperty(ref to, value);
            OnPropertyChanged("CanSubmit");
        }
    }
    public DateTime OutgoingDate
    {
        get => outgoingDate;
        set => SetProperty(ref outgoingDate, value);
    }
    public TimeSpan OutgoingTime
    {
        get => OutgoingDate.TimeOfDay;
        // The date part is kept and only the time of day is replaced; for example, a value of
        // 14:30 on a date set to 10:00 gives the same day at 14:30.
        set => OutgoingDate = OutgoingDate.Date + value;

    }
    public DateTime ReturnDate
    {
        get => returnDate;
        set => SetProperty(ref returnDate, value);
    }
    public TimeSpan ReturnTime
    {
        get => ReturnDate.TimeOfDay;
        set => ReturnDate = ReturnDate.Date + value;
    }

    /// <summary>
    /// These bounds are read from the clock each time they are requested, and ReturnMinimum follows
    /// whatever OutgoingDate currently holds.
    /// </summary>
    public DateTime OutgoingMinimum => DateTime.Now;
    public DateTime OutgoingMaximum => DateTime.Now.AddMonths(1);
    public DateTime ReturnMinimum => OutgoingDate;
    public DateTime ReturnMaximum => OutgoingMaximum;
    public bool IsReturn
    {
        get => isReturn;
        set => SetProperty(ref isReturn, value);
    }
    public bool IsDeparture
    {
        get => isDeparture;
        set => SetProperty(ref isDeparture, value);
    }

    public bool CanSubmit => From != null && To != null;

    public ObservableCollection<RecentJourney> RecentJourneys { get; private set; }

    public ICommand SearchCommand { get; private set; }
    public ICommand FromStationCommand
    {
        get
        {
            return new Command(async () =>
            {
                // The flag stops a second picker from opening while one is still being awaited;
                // taps during the await are ignored.
                if (canExecFrom)
                {
                    canExecFrom = false;

                    //Go to station picker
                    var fromStation = await StationsPage.ChooseStation();

                    //check if we have a result
                    From = fromStation ?? From;

                    // Raised even when the picker returned nothing and From kept its old value.
                    OnPropertyChanged("From");

                    canExecFrom = true;
                }
            });
        }
    }
    public ICommand ToStationCommand
    {
        get
        {
            return new Command(async () =>
            {
                if (canExecTo)
                {
                    canExecTo = false;

                    //Go to station picker
                    var toStation = await StationsPage.ChooseStation();

                    //check if we have a result
                    To = toStation ?? To;

                    OnPropertyChanged("To");

                    canExecTo = true;
                }
            });
        }
    }
    public ICommand SingleSelectedCommand { get; private set; }
    public ICommand RetunSelectedCommand { get; private set; }
    public ICommand SwitchFromToCommand { get; private set; }
    public ICommand DepartingCommand
    {
        get
        {
            return new Command(() =>
            {
                IsDeparture = true;
            });
        }
    }
    public ICommand ArrivingCommand
    {
        get
        {
            return new Command(() =>
            {
                IsDeparture = false;
            });
        }
    }
    public ICommand RecentCommand { get; set; }

    private readonly StationsService stationsService;
    private readonly JourneyPlannerService journeyPlannerService;

    private Station from;
    private Station to;
    private DateTime outgoingDate;
    private DateTime returnDate;
    private bool isReturn;
    private bool isDeparture;

    private bool canExecFrom;
    private bool canExecTo;

    public JourneyPlannerViewModel(StationsService stationsService, JourneyPlannerService journeyPlannerService)
    {
        // Cuts the current time down to a whole minute by dropping seconds and smaller units.
        var now = DateTime.Today.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes);
        // Rounds up to the next multiple of ten minutes that is 2 to 11 minutes away: 14:23 gives
        // (24 % 10) = 4, so 7 minutes are added to reach 14:30, while 14:29 gives 0, so 11 minutes
        // are added to reach 14:40.
        outgoingDate = now.AddMinutes(11 - (now.Minute + 1) % 10);
        returnDate = DateTime.Now;
        isDeparture = true;

        canExecFrom = true;
        canExecTo = true;

        RecentJourneys = new ObservableCollection<RecentJourney>();

        SearchCommand = new Command(OnSearchExecuted);
        SingleSelectedCommand = new Command(OnSingleTicketTypeSelected);
        RetunSelectedCommand = new Command(OnReturnTicketTypeSelected);
        SwitchFromToCommand = new Command(OnFromToSwitched);
        RecentCommand = new Command<RecentJourney>(OnRecentJourneySelected);

        this.stationsService = stationsService;
        this.journeyPlannerService = journeyPlannerService;
    }


    private void OnFromToSwitched(object obj)
    {
        // A temporary variable holds From so that the two stations can be swapped.
        var tmp = From;
        From = To;
        To = tmp;
        OnPropertyChanged("From");
        OnPropertyChanged("To");
    }

    private void OnSingleTicketTypeSelected(object obj)
    {
        IsReturn = false;
    }

    private void OnReturnTicketTypeSelected(object obj)
    {
        // The return time defaults to two hours after the outgoing time, and ReturnTime is raised
        // because it is derived from ReturnDate.
        ReturnDate = OutgoingDate.AddHours(2);
        OnPropertyChanged("ReturnTime");

        IsReturn = true;
    }

    private async void OnSearchExecuted(object obj)
    {
        if (From == null || To == null)
        {
            await Shell.Current.DisplayAlert("Oops", "You must choose a departure and destination station first.", "Ok");
            return;
        }

        // A five-minute grace period lets a time chosen a moment ago still pass the check.
        if (OutgoingDate < DateTime.Now.AddMinutes(-5))
        {
            await Shell.Current.DisplayAlert("Oops", "Your departure time has already passed.", "Ok");
            return;
        }

        // The order of the dates is only checked for return journeys.
        if (IsReturn && ReturnDate < OutgoingDate)
        {
            await Shell.Current.DisplayAlert("Oops", "Your return time must be after your departure time.", "Ok");
            return;
        }

        // The return date is saved only for return journeys and is null otherwise.
        journeyPlannerService.AddRecent(From.CrsCode, to.CrsCode, OutgoingDate, IsReturn ? ReturnDate : null, IsDeparture);

        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Journey plan");

        //plan the journey
        await GoToPage($"JourneyOptionsPage", new { From = From, To = To, OutgoingDate = OutgoingDate, ReturnDate = ReturnDate, IsReturn = IsReturn, IsDeparture = IsDeparture });
    }

    private async void OnRecentJourneySelected(RecentJourney recent)
    {
        // A past outgoing time is moved to today at the same time of day, and the next line pushes
        // it to tomorrow if that is still past; for example, a journey three days ago at 09:00,
        // replayed at 12:00, becomes tomorrow at 09:00.
        var outgoingDate = recent.Outgoing < DateTime.Now
            ? DateTime.Now.Date + recent.Outgoing.TimeOfDay
            : recent.Outgoing;

        outgoingDate = outgoingDate < DateTime.Now ? outgoingDate.AddDays(1) : outgoingDate;

        // The return is shifted by the same amount as the outgoing time, so the gap between the
        // two stays the same.
        var returnDate = recent.Return + (outgoingDate - recent.Outgoing);

        journeyPlannerService.AddRecent(recent.FromCrs, recent.ToCrs, outgoingDate, recent.IsReturn ? returnDate : null, recent.IsDeparture);

        //perform the search using the recent values
        await GoToPage($"JourneyOptionsPage", new { From = recent.From, To = recent.To, OutgoingDate = outgoingDate, ReturnDate = returnDate, IsReturn = recent.IsReturn, IsDeparture = recent.IsDeparture });
    }

    public override async Task LoadData()
    {
        // Load recent journeys

        var recent = await journeyPlannerService.GetRecent();

        // The bound collection is replaced on the main thread because the service call may resume
        // on another thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            RecentJourneys.Clear();
            RecentJourneys.AddRange(recent);

            OnPropertyChanged("RecentJourneys");
        });
    }
}
