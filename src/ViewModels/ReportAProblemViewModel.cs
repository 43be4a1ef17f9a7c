/*
 * Collects a problem report made of name, email, comments, an optional station and an optional
 * photo, and posts it through RemoteAPIService. The photo's bytes are kept apart from the
 * displayed ImageSource so that Submit can encode them as Base64. On success, Submit thanks the
 * user and calls GoBack. Otherwise it shows a retry message and leaves the form filled in.
 */
using Microsoft.AppCenter.Crashes;
using System.Windows.Input;
using WeltaTix.Models;
using WeltaTix.Models.Data;
using WeltaTix.Services;
using WeltaTix.Views;

namespace WeltaTix.ViewModels;

public class ReportAProblemViewModel : BaseViewModel
{
    private readonly RemoteAPIService remoteAPIService;
    private string name;
    private string email;
    private string comments;
    private Station station;
    private ImageSource photo;
    /// <summary>
    /// Holds the raw bytes of the chosen photo. Photo is only for display, and this is what gets
    /// sent.
    /// </summary>
    private byte[] photoData;

    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    public string Email
    {
        get => email;
        set => SetProperty(ref email, value);
    }

    public string Comments
    {
        get => comments;
        set => SetProperty(ref comments, value);
    }

    public Station Station
    {
        get => station;
        set => SetProperty(ref station, value);
    }

    public ImageSource Photo
    {
        get => photo;
        set => SetProperty(ref photo, value);
    }

    public ICommand ChooseStationCommand { get; }
    public ICommand ChooseImageCommand { get; }
    public ICommand SubmitCommand { get; }

    public ReportAProblemViewModel(RemoteAPIService remoteAPIService)
    {
        this.remoteAPIService = remoteAPIService;
        ChooseStationCommand = new Command(ChooseStation);
        ChooseImageCommand = new Command(ChooseImage);
        SubmitCommand = new Command(Submit);
    }

    private async void ChooseStation()
    {
        // A cancelled choice returns null, and the earlier station is kept.
        var chosenStation = await StationsPage.ChooseStation();
        if (chosenStation != null)
        {
            Station = chosenStation;
        }
    }

    private async void ChooseImage()
    {
        var file = await MediaPicker.Default.PickPhotoAsync();
        if (file == null)
        {
            // A cancelled pick keeps the earlier photo.
            return;
        }

        using var stream = await file.OpenReadAsync();
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        // The whole file is copied into memory as one array, which is shared by the upload and the
        // preview.
        var data = memory.ToArray();
        photoData = data;
        // The factory wraps the same array in a new stream on each call, so the image can be read
        // more than once.
        Photo = ImageSource.FromStream(() => new MemoryStream(data));
    }

    private async void Submit()
    {
        // Each submit gets a new UniqueId, so a retry after a failure sends a different id. With
        // no station chosen, Station is sent as null.
        var report = new ProblemReport
        {
            UniqueId = Guid.NewGuid().ToString(),
            Station = Station?.CrsCode,
            Name = Name,
            Email = Email,
            Message = Comments,
            ImageData = photoData == null ? null : Convert.ToBase64String(photoData)
        };

        var sent = false;
        try
        {
            SetBusyStatus(true);
            sent = await remoteAPIService.PostProblemReport(report);
        }
        catch (Exception ex)
        {
            // HttpRequestException and ApiException are treated as expected failures and are not
            // reported. Every failure leaves sent false.
            if (ex is not HttpRequestException and not ApiException)
            {
                Crashes.TrackError(ex);
            }
        }
        finally
        {
            SetBusyStatus(false);
        }

        // sent is also false when PostProblemReport itself returns false, which shows the same
        // retry message.
        if (sent)
        {
            await Shell.Current.DisplayAlert("Report a Problem", "Thank you, your report has been sent.", "Ok");
            GoBack();
        }
        else
        {
            await Shell.Current.DisplayAlert("Report a Problem", "Your report could not be sent. Please check your details and try again.", "Ok");
        }
    }
}
