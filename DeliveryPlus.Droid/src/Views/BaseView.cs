/*
 * Gives every screen the same behavior. OnCreate subscribes to App's scanner, voice and
 * menu-refresh events and OnDestroy removes them; each event only rebuilds the options menu.
 * OnResume resumes the scanner and OnPause pauses it, so the scanner is paused while the screen is
 * in the background. A subclass binds GetCommandInteraction to its view model and overrides
 * OnCommandRequested to ask the user. Back goes to the view model's CallClose when the view model
 * supports it.
 */
using System;
using Android.OS;
using Android.Views;
using DeliveryPlus.Core;
using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Core.ViewModels;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace DeliveryPlus.Droid.Views
{
    /// <summary>
    /// Base of the app's screens. It answers the view model's command question, keeps the options
    /// menu (scanner, voice and diagnostics) in step with App, pauses the scanner while the
    /// screen is in the background, and closes through the view model so its result is returned.
    /// </summary>
    public abstract class BaseView : MvxActivity
    {
        private IMvxInteraction<GetCommandQuestion> _getCommandInteraction;

        /// <summary>Bound one-way to the view model's interaction; each request goes to OnCommandRequested.</summary>
        public IMvxInteraction<GetCommandQuestion> GetCommandInteraction
        {
            get { return _getCommandInteraction; }
            set
            {
                // Unsubscribing from the old interaction first keeps a rebinding from answering
                // each request twice, and a null value leaves no handler attached.
                if (_getCommandInteraction != null)
                    _getCommandInteraction.Requested -= OnCommandRequested;
                _getCommandInteraction = value;
                if (_getCommandInteraction != null)
                    _getCommandInteraction.Requested += OnCommandRequested;
            }
        }

        /// <summary>A screen without its own question answers Cancel, so the view model never waits.</summary>
        protected virtual void OnCommandRequested(object sender, MvxValueEventArgs<GetCommandQuestion> e)
        {
            // Answering at once completes the question with Cancel, so a view model awaiting the
            // callback goes on even on a screen that shows no choices.
            e.Value.SetResultCallback.Invoke(ViewCommandID.Cancel);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // These are static events on App, so each subscription keeps this activity referenced
            // until OnDestroy removes it.
            App.OnRefreshOptionsMenu += App_OnRefreshOptionsMenu;
            App.ScannerStateChanged += App_ScannerStateChanged;
            App.VoicePickStateChanged += App_VoicePickStateChanged;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rebuilding the menu here picks up any scanner or voice change made while another
            // screen was in front.
            App.ResumeScanner();
            InvalidateOptionsMenu();
        }

        protected override void OnPause()
        {
            // This pairs with ResumeScanner in OnResume, so scanning stops while this screen is in
            // the background.
            App.PauseScanner();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            App.OnRefreshOptionsMenu -= App_OnRefreshOptionsMenu;
            App.ScannerStateChanged -= App_ScannerStateChanged;
            App.VoicePickStateChanged -= App_VoicePickStateChanged;
            // Setting the property to null runs its setter, which detaches OnCommandRequested from
            // the view model's interaction.
            GetCommandInteraction = null;
            base.OnDestroy();
        }

        private void App_OnRefreshOptionsMenu(object sender, EventArgs e) => InvalidateOptionsMenu();
        private void App_ScannerStateChanged(ScanerState newState) => InvalidateOptionsMenu();
        private void App_VoicePickStateChanged(ListenStatus newListenStatus) => InvalidateOptionsMenu();

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu1, menu);

            IMenuItem scanner = menu.FindItem(Resource.Id.action_scanner);
            if (scanner != null)
            {
                // The icon checks run in order: a turned-off scanner wins over NotAvailable, which
                // wins over Busy, and any other state shows the idle icon.
                scanner.SetVisible(App.ViewSupportsScanner);
                if (!App.EnableScanner)
                    scanner.SetIcon(Resource.Drawable.BarcodeOff);
                else if (App.CurrentScannerState == ScanerState.NotAvailable)
                    scanner.SetIcon(Resource.Drawable.BarcodeNotAvail);
                else if (App.CurrentScannerState == ScanerState.Busy)
                    scanner.SetIcon(Resource.Drawable.BarcodeRunning);
                else
                    scanner.SetIcon(Resource.Drawable.BarcodeIdle);
            }

            IMenuItem voice = menu.FindItem(Resource.Id.action_voice);
            if (voice != null)
            {
                voice.SetVisible(App.ViewSupportsVoice);
                // Here the microphone check comes before the enable flag, so a device without a
                // microphone shows the not-available icon even when voice is off.
                if (App.CurrentVoicePickState == ListenStatus.NoMicrophone)
                    voice.SetIcon(Resource.Drawable.MicrophoneNotAvail);
                else if (!App.EnableVoice)
                    voice.SetIcon(Resource.Drawable.MicrophoneOff);
                else if (App.CurrentVoicePickState == ListenStatus.Listening)
                    voice.SetIcon(Resource.Drawable.MicrophoneOn);
                else
                    voice.SetIcon(Resource.Drawable.MicrophoneIdle);
            }

            menu.FindItem(Resource.Id.action_diag)?.SetVisible(App.ViewSupportsDiagnostics);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_scanner)
            {
                // The toggles go through AppInterface, and the menu is rebuilt below so the new
                // icon shows at once.
                AppInterface.EnableScanner = !AppInterface.EnableScanner;
            }
            else if (item.ItemId == Resource.Id.action_voice)
            {
                AppInterface.EnableVoice = !AppInterface.EnableVoice;
            }
            else if (item.ItemId == Resource.Id.action_diag)
            {
                App.ExportDiagnosticData();
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
            InvalidateOptionsMenu();
            return true;
        }

        /// <summary>Back closes through the view model, which hands its result to the screen that opened it.</summary>
        public override void OnBackPressed()
        {
            var closable = ViewModel as IBaseViewWithClose;
            if (closable != null)
                closable.CallClose();
            else
                base.OnBackPressed();
        }
    }
}
