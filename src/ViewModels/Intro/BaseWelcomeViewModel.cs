/*
 * Shared base for the intro pages: a title, a description with a default text, and Skip and Next
 * commands. Skip ends the intro directly, while Next is left to each page.
 */
using WeltaTix.Converters;
using WeltaTix.Session;
using System.Windows.Input;

namespace WeltaTix.ViewModels.Intro
{
	public abstract class BaseWelcomeViewModel : BaseViewModel
	{
		private string introTitle;
		private string description = "Instantly see train times and alerts for your regular journeys.";

		public ICommand SkipCommand { get; private set; }
		public ICommand NextCommand { get; private set; }
		public string IntroTitle
		{
			get => introTitle;
			set => SetProperty(ref introTitle, value);
		}

		public string Description
		{
			get => description;
			set => SetProperty(ref description, value);
		}

		protected BaseWelcomeViewModel()
		{
			this.SkipCommand = new Command(OnSkipped);
			this.NextCommand = new Command(OnNextExecuted);
		}

		private void OnSkipped(object obj)
		{
			EndIntro();
		}

		/// <summary>
		/// Records the intro as viewed before going to the main page; subclasses may override to
		/// extend this.
		/// </summary>
		protected virtual void EndIntro()
        {
			SessionHelper.IntroViewed();
			GoToMainPage();
        }

		protected abstract void OnNextExecuted(object obj);
	}
}
