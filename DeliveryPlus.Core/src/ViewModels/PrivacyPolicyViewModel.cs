/*
 * Lets the user accept the privacy policy and choose whether camera and microphone access is
 * allowed, then saves those choices. Initialize loads the three flags from Settings.
 * ValidateAndSaveCommand refuses to go on until the policy is accepted, and asks for confirmation
 * for each permission that is turned off. Only after all of that does it write the flags back to
 * Settings, set the "Saved" return value, close this page and navigate to MainViewModel.
 * OpenPrivacyPolicyCommand tries to open the policy web page through IFileService, and shows an
 * alert with the address if that fails.
 */
using System;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// Prepare ignores the incoming BaseViewParameters, and the string result is set to "Saved"
    /// only on a successful save.
    /// </summary>
    class PrivacyPolicyViewModel : BaseViewModel<BaseViewParameters,string>
    {
        #region Private variables and properties        
        private bool _acceptPrivacyPolicy;
        private bool _allowCamera;
        private bool _allowMIcrophone;

        private MvxCommand _validateAndSaveCommand;
        private MvxCommand _openPrivacyPolicyCommand;
        #endregion

        #region Public proeprties
        public bool AcceptPrivacyPolicy { get { return _acceptPrivacyPolicy; } set { SetProperty(ref _acceptPrivacyPolicy, value); } }
        /// <summary>
        /// CameraBackgroundColor is computed from AllowCamera and has no setter of its own, so its
        /// change is raised here.
        /// </summary>
        public bool AllowCamera { get { return _allowCamera; } set { SetProperty(ref _allowCamera, value); RaisePropertyChanged(nameof(CameraBackgroundColor)); } }
        /// <summary>
        /// Green when access is allowed, red when it is not; MicrophoneBackgroundColor follows the
        /// same rule.
        /// </summary>
        public MvxColor CameraBackgroundColor => AllowCamera ? MvxColors.Green : MvxColors.Red;
        

        public bool AllowMicrophone { get { return _allowMIcrophone; } set { SetProperty(ref _allowMIcrophone, value); RaisePropertyChanged(nameof(MicrophoneBackgroundColor)); } }
        public MvxColor MicrophoneBackgroundColor => AllowMicrophone ? MvxColors.Green : MvxColors.Red;


        #endregion
        #region Initialization

        public PrivacyPolicyViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
        /// <summary>
        /// Assigning through the properties rather than the fields also raises the change for both
        /// background colors.
        /// </summary>
        public override System.Threading.Tasks.Task Initialize()
        {
            AllowMicrophone = Settings.AllowMicrophone;
            AllowCamera = Settings.AllowCamera;
            AcceptPrivacyPolicy = Settings.PrivacyPolicyAccepted;
            return base.Initialize();
        }
        public override void Prepare(BaseViewParameters parameter)
        {
        }
        #endregion

        #region Commands
        public ICommand ValidateAndSaveCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always get the same
                // command instance.
                _validateAndSaveCommand = _validateAndSaveCommand ?? new MvxCommand(() => ValidateAndSaveSettings());
                return _validateAndSaveCommand;
            }
        }

        public ICommand OpenPrivacyPolicyCommand
        {
            get
            {
                _openPrivacyPolicyCommand = _openPrivacyPolicyCommand ?? new MvxCommand(() => OpenPrivacyPolicy());
                return _openPrivacyPolicyCommand;
            }
        }
        #endregion 

        private async void OpenPrivacyPolicy()
        {
            bool openSuccess = false;
            IFileService fc =  Mvx.IoCProvider.Resolve<IFileService>();
            // With no service there is no attempt at all, and the code falls straight through to
            // the alert.
            if (fc != null)
            {
                try
                {
                    // Any exception thrown by OpenURL is caught and counts as failure; only a call
                    // that returns normally sets openSuccess.
                    fc.OpenURL("http://www.privacy-host.example/DeliveryPlusPrivacyPolicy");
                    openSuccess = true;
                }
                catch
                {
                    openSuccess = false;
                }

            }
            if (openSuccess == false)
            {
                // The alert repeats the policy address so the user can enter it in a browser by
                // hand.
                await App.DisplayAlertAsync( "WARNING", $"Unable to open web page." + Environment.NewLine + Environment.NewLine +
                    "Please manually open your web browser and go to:" + Environment.NewLine + 
                    "http://www.privacy-host.example/DeliveryPlusPrivacyPolicy", "OK");
            }
        }

        private async void ValidateAndSaveSettings()
        {
            if (AcceptPrivacyPolicy == false)
            {
                //user must accept privacy policy
                await App.DisplayAlertAsync("Accepance Required", "You must accept privacy policy to use this program.", "OK");   
            }
            else
            {
                bool continueSaving = true;
                // The microphone is checked first; if its prompt is cancelled, continueSaving
                // becomes false and the camera prompt is skipped.
                if(AllowMicrophone == false)
                {
                    if(await App.DisplayAlertAsync("WARNING", "By not allowing microphone access, Voice Delivery will be unavailable." + Environment.NewLine +
                        "Are you sure that you want to disable microphone access?","Disable","Cancel") != DialogButton.OKButton)
                    {
                        continueSaving = false;
                    }
                }

                if (continueSaving && AllowCamera == false)
                {
                    if (await App.DisplayAlertAsync("WARNING", "By not allowing camera access, emailing photos of damaged product will be unavailable." + Environment.NewLine +
                        "Are you sure that you want to disable camera access?", "Disable", "Cancel") != DialogButton.OKButton)
                    {
                        continueSaving = false;
                    }
                }
                // Settings are written only when every check passes; a cancel leaves Settings
                // unchanged and the page open with the user's toggles.
                if (continueSaving)
                {
                    Settings.AllowCamera = AllowCamera;
                    Settings.AllowMicrophone = AllowMicrophone;
                    Settings.PrivacyPolicyAccepted = AcceptPrivacyPolicy;                    
                    // The return value is set before closing so the calling view model receives
                    // "Saved".
                    SetReturnValue("Saved");
                    await CallClose();
                    //navigate to main page
                    await _navigationService.Navigate<MainViewModel>();
                }
            }
        }
    }
}
