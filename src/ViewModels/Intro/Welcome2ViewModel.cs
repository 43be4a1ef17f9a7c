/*
 * Second intro page: sets its title, and Next navigates to Welcome3Page.
 */
using WeltaTix.Session;
using System;

namespace WeltaTix.ViewModels.Intro
{
    public class Welcome2ViewModel : BaseWelcomeViewModel
    {
        public Welcome2ViewModel()
        {
            this.IntroTitle = "New Feature Info";
        }

        protected override async void OnNextExecuted(object obj)
        {
            await GoToPage("Welcome3Page");
        }
    }
}
