/*
 * First intro page: sets its title, and Next navigates to Welcome2Page.
 */
using WeltaTix.Session;
using System;

namespace WeltaTix.ViewModels.Intro
{
    public class Welcome1ViewModel : BaseWelcomeViewModel
    {

        public Welcome1ViewModel()
        {
            this.IntroTitle = "Personalised Dashboard";
        }

        /// <summary>
        /// async void: navigation exceptions are not observed by the command.
        /// </summary>
        protected override async void OnNextExecuted(object obj)
        {
            await GoToPage("Welcome2Page");
        }
    }
}
