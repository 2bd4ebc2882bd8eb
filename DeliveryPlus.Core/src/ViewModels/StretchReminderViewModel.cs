/*
 * Holds a fixed list of four stretching tips, filled in the constructor and exposed for display;
 * the navigation parameter is ignored.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace DeliveryPlus.Core.ViewModels
{
    class StretchReminderViewModel : BaseViewModel<BaseViewParameters, Object>
    {
        /// <summary>
        /// The property has no setter and returns the list that the constructor filled.
        /// </summary>
        public List<string> Suggestions
        {
            get
            {
                return _suggestions;
            }
        }

        private List<string> _suggestions = new List<string>();

        public StretchReminderViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _suggestions.Add("*Use gentle motions.Don't force the stretch.");
            _suggestions.Add("* Move to warm up the muscles before stretching.");
            _suggestions.Add("* Don’t hold your breath while stretching.");
            _suggestions.Add("* Don’t hold a stretch for more than 15 seconds.");

        }

        public override void Prepare(BaseViewParameters parameter)
        {
        }
    }
}
