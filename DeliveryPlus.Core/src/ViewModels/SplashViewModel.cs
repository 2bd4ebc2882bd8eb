/*
 * Backs the splash and about screen. Prepare copies the caller's DisplayingSplash flag, and Start
 * reads the app version and hardware ID from an optional version service. Both methods write
 * backing fields directly, so neither raises change notifications.
 */
using System;
using System.Linq.Expressions;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Core.ViewModels
{
    public class SplashViewModel : 
        BaseViewModel<SplashParameters, object>
    {
        String _versionStr;
        Boolean _displayingSpash;
        private String _hardwareID = String.Empty;


        public SplashViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _versionStr = String.Empty;
            // The view model defaults to splash mode until Prepare copies the caller's flag.
            _displayingSpash = true;
        }


        public String Version
        {
            get => _versionStr;
            set
            {
                _versionStr = value;
                RaisePropertyChanged(() => Version);
            }
        }

        public Boolean DisplayingSplash
        {
            get => _displayingSpash;
            set
            {
                _displayingSpash = value;
                RaisePropertyChanged(() => DisplayingSplash);
            }
        }

        public override void Start()
        {
            base.Start();
            IVersionService ver = null;
            // A failed resolve is treated like a missing service, which leaves the version and
            // hardware ID as empty strings.
            try
            {
                ver = Mvx.IoCProvider.Resolve<IVersionService>();
            }
            catch
            {
                ver = null;
            }
            if (ver != null)
            {
                this._hardwareID = ver.HardwareID();
                this._versionStr = ver.Version();
            }
        }


        public override void Prepare(SplashParameters parameter)
        {
            // Writing the field skips the property setter, so DisplayingSplash is not announced
            // here.
            this._displayingSpash = parameter.DisplayingSplash;
        }
    }

    public class SplashParameters : BaseViewParameters
    {
        public Boolean DisplayingSplash { get; set; }
    }


}
