/*
 * Base for the app's view models: property-change plumbing, a busy flag mirrored onto the Shell,
 * and thin wrappers over Shell navigation. Derived classes hook Subscribe and Unsubscribe for
 * event wiring and override LoadData to fetch their content. The navigation helpers all go through
 * Shell.Current, so they need a running Shell.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using WeltaTix.Models;
using WeltaTix.Services;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WeltaTix.ViewModels
{
    public abstract class BaseViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Setting this also copies the value to Shell.Current.IsBusy when a Shell exists, so the
        /// page shows its activity state; derived classes change it through SetBusyStatus.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                SetProperty(ref isBusy, value);

                if (Shell.Current != null)
                {
                    Shell.Current.IsBusy = value;
                }
            }
        }

        public int Skip { get; set; }
        bool hasNewMessage;
        public bool HasNewMessage
        {
            get => hasNewMessage;
            set
            {
                SetProperty(ref hasNewMessage, value);
            }
        }

        string title = string.Empty;
        bool isBusy = false;

        /// <summary>
        /// Subscribe is virtual and called here, so an override runs before the derived
        /// constructor's body and cannot rely on fields that body sets.
        /// </summary>
        protected BaseViewModel()
        {
            Subscribe();
        }

        public virtual void Subscribe()
        {
        }

        public virtual void Unsubscribe()
        {
        }

        public void SetBusyStatus(bool busyStatus)
        {
            IsBusy = busyStatus;
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public async void GoBack()
        {
            await Shell.Current.GoToAsync("..");
        }

        public async void GoToMainPage()
        {
            await Shell.Current.GoToAsync("//MainPage");
        }

        /// <summary>
        /// A null url is passed on as an empty route.
        /// </summary>
        public async Task GoToPage(string url)
        {
            await Shell.Current.GoToAsync(url ?? "");
        }

        public async Task GoToPage(string url, object parameters)
        {
            await Shell.Current.GoToAsync(url ?? "", ObjectToDictionary(parameters));
        }

        public async Task GoToPage(string url, Dictionary<string, object> parameters)
        {
            await Shell.Current.GoToAsync(url ?? "", parameters);
        }

        public async Task GoToModalPage(Page page)
        {
            await Shell.Current.Navigation.PushModalAsync(page);
        }

        public async Task CloseModalPage()
        {
            await Shell.Current.Navigation.PopModalAsync();
        }

        public async Task GoToLoginPage()
        {
            await Shell.Current.GoToAsync("//LoginPage");
        }

        protected async Task LoadUserProfile()
        {
        }

        public string AccessToken { get; private set; }

        /// <summary>
        /// Reads every public instance property by reflection, so new { Id = 5 } yields one entry
        /// "Id" mapped to 5; values must not be null, since GetType is called on it.
        /// </summary>
        private Dictionary<string, object> ObjectToDictionary(object values)
        {
            return values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
        }

        /// <summary>
        /// Runs onChanged and then raises PropertyChanged only when the new value differs by the
        /// type's default equality, and returns whether it changed; assigning the same instance
        /// again, even a mutated one, raises nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual Task LoadData()
        {
            return LoadUserProfile();
        }

        public virtual void Dispose()
        {
        }
    }
}
