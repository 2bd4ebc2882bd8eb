/*
 * Connects the pull-to-refresh gesture to an ICommand. Both constructors call Init, which
 * subscribes to the layout's Refresh event. Each pull then runs whatever RefreshCommand holds at
 * that moment, so the command can be assigned or replaced at any time.
 */
using Android.Content;
using Android.Util;
using System.Windows.Input;
using Android.Support.V4.Widget;


namespace DeliveryPlus.Droid.CustomControls
{
    public class MvxSwipeRefreshLayout : Android.Support.V4.Widget.SwipeRefreshLayout
    {
        public MvxSwipeRefreshLayout (Context context, IAttributeSet attrs) : 
            base(context, attrs)
        {
            Init ();
        }

        public MvxSwipeRefreshLayout (Context context) : 
            base(context)
        {
            Init ();
        }


        // Holds refresh command
        public ICommand RefreshCommand { get; set; }


        /// <summary>
        /// Initializes the control
        /// </summary>
        private void Init ()
        {
            // capture event
            this.Refresh += (sender, e) => {
                // With no command assigned, the pull does nothing; when a command runs, its
                // parameter is always null.
                if (this.RefreshCommand != null)
                {
                    // invoke refresh command
                    RefreshCommand.Execute(null);
                }
            };
        }
    }
}
