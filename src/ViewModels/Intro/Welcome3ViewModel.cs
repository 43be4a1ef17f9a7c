/*
 * Last intro page: Next ends the intro just as Skip does.
 */
using WeltaTix.Session;

namespace WeltaTix.ViewModels.Intro
{
    public class Welcome3ViewModel : BaseWelcomeViewModel
    {

        public Welcome3ViewModel()
        {
            this.IntroTitle = "Live Maps";
        }

        protected override void OnNextExecuted(object obj)
        {
            EndIntro();
        }
    }
}
