/*
 * Chooses the first screen at startup: the privacy policy view model while the policy is not
 * accepted, otherwise the main view model.
 */
using System.Threading.Tasks;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DeliveryPlus.Core.Helpers;

namespace DeliveryPlus.Core
{
    public class AppStart : MvxAppStart
    {
        private readonly IMvxNavigationService _navigationService;
        public AppStart(IMvxApplication app, IMvxNavigationService mvxNavigationService) : base(app, mvxNavigationService)
        {
            _navigationService = mvxNavigationService;
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            // App.Initialize clears this flag when the reported policy version changes, which
            // routes the user through the policy screen again.
            if (!Settings.PrivacyPolicyAccepted)
            {
                return NavigationService.Navigate<PrivacyPolicyViewModel>();
            }
            return NavigationService.Navigate<MainViewModel>();

        }
    }
}
