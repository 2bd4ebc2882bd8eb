/*
 * Drives the main delivery screen. It loads deliveries from the local database, groups them by
 * ship date for display, and sends server commands through ActiveCommandRepository. Initialize
 * runs InitializePage, which purges stale photos, log entries and deliveries before reloading the
 * list; TryAgain repeats only the privacy-policy gate and the reload. Repository events feed
 * SetErrorMessage and the activity flags. Setting a non-empty ErrorMessage arms the one-shot
 * _errTimer, which clears the banner after ErrorMessageDisplayTime milliseconds. A second one-shot
 * timer, _stretchTimer, re-arms itself on each firing to show a stretch reminder screen at
 * intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.UI;

using MvvmCross.Base;

using Java.IO;

using DeliveryPlus.Core.Enums;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using DeliveryPlus.Core.CommServer;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;

namespace DeliveryPlus.Core.ViewModels
{
	/// <summary>
	/// The view model receives BaseViewParameters on navigation and declares object as its result
	/// type.
	/// </summary>
	public class MainViewModel : BaseViewModel<BaseViewParameters,object>
	{
		/// <summary>
		/// Follows the repository's communication status, and DeleteDelivery also sets it directly;
		/// RefreshDeliveries and ShowDeliveryActionViewModel refuse to act while it is true.
		/// </summary>
		bool _isActivityRunning;
		bool _cancelActivity;
		bool _isInitializing;
		bool _initializationFailed;
		bool _showRecordCount;
		bool _showErrorMessage;

		string _activityMessage;
		string _initializationMessage;
        string _deliveriesAvailableMessage;
		string _errorMessage;

		MvxColor _errorMessageColor;

		/// <summary>
		/// Milliseconds the error banner stays visible. Zero or a negative value makes
		/// StartErrorMessageTimer pass -1, so the banner stays until ErrorMessage is cleared.
		/// </summary>
		int _errorMessageDisplayTime;
		int _byteCount;
		int _recordCount;

		/// <summary>
		/// The result of the last SetErrorMessage call; it chooses between the 2000 ms and 7500 ms
		/// display times.
		/// </summary>
		ServerCommandError _lastCommandError;

		List<GroupedDeliveryList> _deliveryList;

		/// <summary>
		/// These commands are created on first access and cached; CancelAllCommands is the
		/// exception and builds a new command on each get.
		/// </summary>
		MvxCommand   _showCommLogCommand;
		MvxCommand   _tryAgainCommand;
		MvxCommand   _showSetupCommand;
        MvxCommand   _showSendDeliveryCommand;
        MvxCommand   _reloadDeliveriesCommand;
		MvxCommand   _refreshDeliveriesCommand;

		/// <summary>
		/// Created disarmed in the constructor and armed only through Change, so it never fires
		/// before an error message is shown.
		/// </summary>
		Timer _errTimer;
		/// <summary>
		/// Stays null until Prepare or InitializePage arms it; the null check in InitializePage
		/// keeps a second timer from being created.
		/// </summary>
		Timer _stretchTimer;

		public override string ViewName { get { return "Main View"; } }
		public override bool ViewSupportsDiagnostics { get { return true; } }

		public bool IsActivityRunning { get { return _isActivityRunning; }
			set
			{
				if (_isActivityRunning != value)
				{
					// Starting an activity resets CancelActivity to false, so the next cancel
					// request counts as a change and reaches the repository again. Ending an
					// activity hides the record counter.
					if (value)
						CancelActivity = false;
					else
						ShowRecordCount = false;

					_isActivityRunning = value;

					RaisePropertyChanged(() => IsActivityRunning);
				}
			}
		}

		/// <summary>
		/// Setting it to true calls CancelAllCommands on the repository, ends the activity and
		/// shows "Activity Canceled."
		/// </summary>
		public bool CancelActivity { get { return _cancelActivity; }
			set
			{
				// Only a change runs the cancel logic. A repeated true has no effect until
				// IsActivityRunning resets the flag on the next activity start.
				if (_cancelActivity != value)
				{
					_cancelActivity = value;

					RaisePropertyChanged(() => CancelActivity);

					if (_cancelActivity)
					{
						ActiveCommandRepository.CancelAllCommands();
						ActivityMessage = "Activity Canceled.";
						IsActivityRunning = false;
					}
				}
			}

		}

		public bool IsInitializing { get { return _isInitializing; }
			set
			{
				if (_isInitializing != value)
				{
					// Entering initialization clears any earlier failure so the retry UI is hidden
					// while work runs.
					if (value)
						InitializationFailed = false;

					_isInitializing = value;

					RaisePropertyChanged(() => IsInitializing);
				}
			}
		}

		public bool InitializationFailed {
			get { return _initializationFailed; }
			set {
				if (_initializationFailed != value) {
					_initializationFailed = value;

					RaisePropertyChanged (() => InitializationFailed);
				}
			}
		}

        public bool ShowRecordCount
        {
            get { return _showRecordCount; }
            set
            {
                if (_showRecordCount != value)
                {
                    _showRecordCount = value;

                    RaisePropertyChanged (() => ShowRecordCount);
                }
            }
        }

		public bool ShowErrorMessage {
			get { return _showErrorMessage; }
			set {
				if (_showErrorMessage != value) {
					_showErrorMessage = value;

					RaisePropertyChanged (() => ShowErrorMessage);
				}
			}
		}

		public string ActivityMessage { get { return _activityMessage; }
			set {
				// Raises a change notification even when the value is unchanged.
				_activityMessage = value;

				RaisePropertyChanged(() => ActivityMessage);
			}
		}

		public string ErrorMessage {
			get { return _errorMessage; }
			set {
				// The timer logic below runs even when the value is unchanged, so assigning the
				// same non-empty message again restarts the display countdown. An empty value
				// while the banner is shown ends it at once.
				if (ErrorMessage != value) {
					_errorMessage = value;

					RaisePropertyChanged(() => ErrorMessage);
				}

				if(!string.IsNullOrEmpty(value))
					StartErrorMessageTimer();
				else if(ShowErrorMessage)
					EndErrorMessageTimer(null);
			}
		}

		public MvxColor ErrorMessageColor
		{
			get { return _errorMessageColor; }
			set
			{
				if (_errorMessageColor != value)
				{
					_errorMessageColor = value;
					RaisePropertyChanged(()  => ErrorMessageColor);
				}
			}
		}

		public int ErrorMessageDisplayTime {
			get { return _errorMessageDisplayTime; }
			set {
				// While the banner is visible, a new time re-arms the timer and restarts the
				// countdown in full. For example, comms stopping with a success sets 2000, so a
				// banner already on screen hides 2 s later; 0 keeps it up indefinitely.
				_errorMessageDisplayTime = value;

				RaisePropertyChanged(() => ErrorMessageDisplayTime);

				if (ShowErrorMessage)
					StartErrorMessageTimer ();
			}
		}

		public int ByteCount {
			get { return _byteCount; }
			set {
				_byteCount = value;

				RaisePropertyChanged(() =>  ByteCount);
			}
		}

		public int RecordCount {
			get { return _recordCount; }
			set {
				_recordCount = value;

				RaisePropertyChanged(() => RecordCount);
			}
		}

		public ServerCommandError LastCommandError {
			get { return _lastCommandError; }
			// Only SetErrorMessage writes this property.
			private set {
				if (_lastCommandError != value) {
					_lastCommandError = value;

					RaisePropertyChanged(() => LastCommandError);
				}
			}
		}

        public List<GroupedDeliveryList> DeliveryList
        {
            get { return _deliveryList; }
            set {
                // ReloadDeliveries always assigns a new list instance, so this raises a change and
                // the bound list redraws.
                SetProperty(ref _deliveryList, value);
            }
        }

		/// <summary>
		/// The screen starts in the initializing state with a 10 s green banner time. The four
		/// repository events are subscribed here and removed again in the finalizer.
		/// </summary>
		public MainViewModel(IMvxNavigationService navigationService) : base(navigationService)
		{
			_isActivityRunning 		= false;
			_cancelActivity    		= false;
			_isInitializing    		= true;
			_initializationFailed 	= false;
			_activityMessage   		= string.Empty;
			_initializationMessage  = string.Empty;
            _deliveriesAvailableMessage = string.Empty;
			_showErrorMessage  		= false;
			_errorMessage      		= string.Empty;
			_errorMessageDisplayTime = 10000;
			_errorMessageColor 	 	= MvxColors.Green;
			_showRecordCount        = false;
			_byteCount         		= 0;
			_recordCount       		= 0;
            _deliveryList           = new List<GroupedDeliveryList>() ;

            _lastCommandError   = ServerCommandError.NotSet;

			// A due time of Timeout.Infinite keeps the timer disarmed until StartErrorMessageTimer
			// calls Change.
			_errTimer = new Timer(EndErrorMessageTimer, null, Timeout.Infinite, Timeout.Infinite);

			ActiveCommandRepository.ByteCountUpdate += OnByteCountUpdate;
			ActiveCommandRepository.CommandComplete += OnCommandCompleted;
			ActiveCommandRepository.ConnectionStatusUpdate += OnConnectionStatusUpdate;
			ActiveCommandRepository.CommStatusChanged += OnCommStatusChanged;			
		}

		/// <summary>
		/// Removes the four handlers added in the constructor.
		/// </summary>
		~MainViewModel()
		{
			ActiveCommandRepository.ByteCountUpdate -= OnByteCountUpdate;
			ActiveCommandRepository.CommandComplete -= OnCommandCompleted;
			ActiveCommandRepository.ConnectionStatusUpdate -= OnConnectionStatusUpdate;
			ActiveCommandRepository.CommStatusChanged -= OnCommStatusChanged;
		}

		/// <summary>
		/// The same text goes to the activity line and to the banner; the banner colour comes from
		/// the error code.
		/// </summary>
		void OnConnectionStatusUpdate (object sender, CommandResult commandStatus)
		{
			ActivityMessage = commandStatus.Message;

			SetErrorMessage(commandStatus.Message, commandStatus.ErrorCode);
		}
		void OnCommStatusChanged (object sender, bool commsRunning)
		{
			// The display-time changes below happen only on a real transition. IsActivityRunning
			// is updated last, so SetErrorMessage still sees the old state while the banner is
			// reset.
			if (commsRunning != IsActivityRunning)
			{
				if (commsRunning)
				{
					SetErrorMessage (string.Empty, ServerCommandError.NoError);

					// Set after SetErrorMessage, which gives 2000 ms while no activity is running yet.
					ErrorMessageDisplayTime = 0;

					ShowRecordCount = true;
				}
				else
				{
					ShowRecordCount = false;

					// Comms ending re-arms a visible banner: 2 s after a success and 7.5 s after
					// any other result.
					if (LastCommandError == ServerCommandError.NoError)
						ErrorMessageDisplayTime = 2000;
					else
						ErrorMessageDisplayTime = 7500;
				}
			}

			IsActivityRunning = commsRunning;
		}

		/// <summary>
		/// Reports the result, then waits at most 500 ms for the list reload. Task.Wait with a
		/// timeout returns when the time is up, and the reload task keeps running.
		/// </summary>
		void OnCommandCompleted(object sender, CommandResult commandStatus)
		{
			SetErrorMessage(commandStatus.Message, commandStatus.ErrorCode);
			ReloadDeliveries().Wait(500);
		}

		void OnByteCountUpdate (object sender, int recordCnt, int byteCount)
		{
			ByteCount = byteCount;
			RecordCount = recordCnt;

			// The counter shows as soon as either count is positive. For example, records 0 and
			// bytes 512 gives true.
			ShowRecordCount = (ByteCount > 0 || RecordCount > 0);
		}

        public string DeliveriesAvailableMessage
        {
            get { return _deliveriesAvailableMessage; }
            set
            {
                _deliveriesAvailableMessage = value;
                RaisePropertyChanged(() => DeliveriesAvailableMessage);
            }
        }

        public string InitializationMessage
        {
            get { return _initializationMessage; }
            set
            {
                _initializationMessage = value;
                RaisePropertyChanged(() => InitializationMessage);
            }
        }
		
		public ICommand  CancelAllCommands {
		
			// Setting CancelActivity to true calls CancelAllCommands on the repository through
			// that property's setter.
			get{ return new MvxCommand(() => CancelActivity = true); }
		}

		public ICommand ShowCommLogCommand
		{
			get	{
				_showCommLogCommand = _showCommLogCommand ?? new MvxCommand(async () => await ShowCommLog());
				return _showCommLogCommand;
			}
		}

		public ICommand TryAgainCommand
		{
			get {
				_tryAgainCommand = _tryAgainCommand ?? new MvxCommand(() => TryAgain());
				return _tryAgainCommand;
			}
		}

		public ICommand ShowSetupCommand
		{
			get	{
				_showSetupCommand = _showSetupCommand ?? new MvxCommand(() => ShowSetup());
				return _showSetupCommand;
			}
		}

		public ICommand ShowSendDeliveryCommand
		{
			get	{
                _showSendDeliveryCommand = _showSendDeliveryCommand ?? new MvxCommand(() => SendDelivery(null));
				return _showSendDeliveryCommand;
			}
		}

        public ICommand ReloadDeliveriesCommand
        {
            get
            {
                _reloadDeliveriesCommand = _reloadDeliveriesCommand ?? new MvxCommand(async () => await ReloadDeliveries());
                return _reloadDeliveriesCommand;
            }
        }

        public ICommand RefreshDeliveriesCommand
		{
			get
			{
				_refreshDeliveriesCommand = _refreshDeliveriesCommand ?? new MvxCommand(async () => await RefreshDeliveries());
				return _refreshDeliveriesCommand;
			}
		}

		async Task ShowCommLog ()
		{
			await _navigationService.Navigate<CommLogViewModel, BaseViewParameters>(new BaseViewParameters());
		}

		async void ShowSetup ()
		{
			await  _navigationService.Navigate<SetupViewModel, BaseViewParameters> (new BaseViewParameters());
		}

		/// <summary>
		/// Runs the cleanup steps only after the privacy policy has been accepted. Exceptions in
		/// those steps are logged to the comm log and do not by themselves fail initialization. The
		/// result depends on the policy flag and on whether ReloadDeliveries succeeds.
		/// </summary>
		async Task<bool> InitializePage ()
		{
			IsInitializing = true;
			InitializationMessage = "Please wait." + Environment.NewLine + "Page is initializing ...";

			try
			{
				if (Settings.PrivacyPolicyAccepted && IsInitializing)
				{
					// When auto-retrieve is on, a SelectRoute command for today runs through
					// RunCommand, with the toast and alerts shown.
					if(Settings.AutoRetrieveDeliveries)
					{
						InitializationMessage = "Searching for available deliveries";
						await GetDeliveries();
					}

					if(!string.IsNullOrEmpty(App.PhotoDir))
					{
						try
						{
							InitializationMessage = "Purging Old Photos";

							// Keeps each .jpg whose full path matches a PhotoFilename stored in
							// the delivery document details and deletes every other .jpg in
							// App.PhotoDir. A failed delete is ignored per file, and any failure
							// of the whole purge is ignored.
							List<string> _validPhotos = new List<string>();

							var _photos = await DeliveryPlusDB.GetAllDeliveryDocumentDetails();
							foreach (var _photo in _photos)
								if (!string.IsNullOrEmpty (_photo.PhotoFilename))
									_validPhotos.Add (_photo.PhotoFilename);

							var _fileDir = new Java.IO.File(App.PhotoDir);
							// Java's File.listFiles returns null when the path is not a readable
							// directory, which the null check below covers.
							var _files = _fileDir.ListFiles ();

							if (_files != null)
							{
								foreach (var _file in _files) {
									if(_file.Path.EndsWith(".jpg"))	{
										// List.Find returns null when no stored name matches, so
										// IsNullOrEmpty is true and the file is deleted. For
										// example, a file /photos/a.jpg with no matching record is
										// removed.
										if (string.IsNullOrEmpty (_validPhotos.Find (x => x == _file.Path))) {
											try { _file.Delete (); } catch {}
										}
									}
								}
							}
						}
						catch {}
					}

					InitializationMessage = "Purging communications log";
					await DeliveryPlusDB.PurgeCommLogEntries(14);

					InitializationMessage = "Purging old deliveries";
					var deliveries = await DeliveryPlusDB.GetAllDeliveries();
					foreach(Delivery _delivery in deliveries)
					{
						// purge any "old" deliveries
						if(_delivery.ShipDate < DateTime.Today.AddDays(-21) 
							|| ((_delivery.IsSent || (!_delivery.IsLoaded && !_delivery.IsDownloading)) && _delivery.ShipDate < DateTime.Today.AddDays(-3)))
							await DeliveryPlusDB.DeleteDelivery(_delivery);
					}

					InitializationMessage = "Purging orphaned records";
					int recsPurged = await DeliveryPlusDB.PurgeOrphanedRecords();

					// The comm log gets an entry only when at least one record was actually
					// removed.
					if(recsPurged > 0)
						await DeliveryPlusDB.AddToCommLogAsync(Guid.Empty, "MainViewModel.Initialize", string.Format("Purged {0} records.", recsPurged));

					//Send any unsent Stop Status Updates
					var ssuItems = await DeliveryPlusDB.GetUnsentStopStatuses();
					List<StopStatusUpdate> stopStatuses = ssuItems.ToList();

					// Runs SendRteData for today straight through the repository when unsent stop
					// statuses exist. This skips RunCommand, so no toast, Load handling or list
					// reload happens here.
					if (stopStatuses.Count > 0) {
						InitializationMessage = "Sending stop status updates";
						await ActiveCommandRepository.RunCommand(ActiveCommandRepository.CreateCommand("SendRteData NONE XX " + DateTime.Today.ToString ("MM/dd/yyyy", App.USCultureFormat)));
					}

					// Make sure there is a default reason
					try
					{
						var _reason = await  DeliveryPlusDB.GetReason(string.Empty);
						if(_reason == null)
							await DeliveryPlusDB.SaveItemAsync(new  Reason());

						var _noScanReason = await DeliveryPlusDB.GetNoScanReason(string.Empty);
						if(_noScanReason == null)
							await DeliveryPlusDB.SaveItemAsync(new NoScanReason());
					}
					catch {}
				}
			}
			catch (Exception e) {
				// Logging the exception may itself fail; that failure is ignored so the policy
				// check and reload below still run.
				try
				{
					await DeliveryPlusDB.AddToCommLogAsync (Guid.Empty, "MainViewModel.Initialize", 
						string.Format ("Exception : {0}", e.Message));
				}
				catch { }
			}

			if (Settings.PrivacyPolicyAccepted)
			{
				var dels = await DeliveryPlusDB.GetAllDeliveries();

				// Initialization succeeds only when the grouped list could be built from the
				// database.
				if (await ReloadDeliveries())
				{
					InitializationMessage = "Initialization Completed ...";
					IsInitializing = false;
					InitializationFailed = false;

					App.VerifyBluetoothScanner ();

					// The stretch timer is one-shot. StretchTimer re-arms it after each firing.
					// Armed from the loaded flags, unless Prepare already armed it.
					await App.LoadControlFlags ();
					if (_stretchTimer == null && App.EnableStretch && App.StretchInterval > 0) {
						_stretchTimer = new Timer (StretchTimer, null, App.StretchInterval * 1000, Timeout.Infinite);
					}
				}
				else
				{
					InitializationFailed = true;
					InitializationMessage = "Page initialization failed." + Environment.NewLine + Environment.NewLine +
					"Please press <Try Again> to retry initialization";
				}
			}
			else
			{
				InitializationFailed = true;
				InitializationMessage = "Privacy Policy must be accepted to run this program." + Environment.NewLine + Environment.NewLine +
				"Please press <Try Again> to retry initialization";
			}

			// Returns true when initialization ended without a failure.
			return (!InitializationFailed);
		}
		
		/// <summary>
		/// A retry: it shows the privacy policy screen when the policy is not yet accepted, then
		/// checks the flag again. It does not repeat InitializePage's purge steps. The "Finished"
		/// alert must be dismissed before IsInitializing turns false.
		/// </summary>
		async void TryAgain()
		{
			InitializationFailed = false;

			try
			{
				if(!Settings.PrivacyPolicyAccepted)
				{
					InitializationMessage = "Verifying privacy policy";
					await _navigationService.Navigate<PrivacyPolicyViewModel, BaseViewParameters>(new BaseViewParameters());

					bool bPassed = Settings.PrivacyPolicyAccepted;					
				}
			}
			catch {}

			if(Settings.PrivacyPolicyAccepted)
			{
				if(await ReloadDeliveries())
				{
					InitializationMessage = "Initialization Completed ...";

					await App.DisplayAlertAsync(string.Empty, "Finished", "OK");

					IsInitializing = false;
				}
				else
				{
					InitializationFailed = true;
					InitializationMessage = "Page initialization failed." + Environment.NewLine + Environment.NewLine +
					"Please press <Try Again> to retry initialization";
				}
			}
			else
			{
				InitializationFailed = true;
				InitializationMessage = "Privacy Policy must be accepted to run this program." + Environment.NewLine + Environment.NewLine +
					"Please press <Try Again> to retry initialization";
			}
		}

		async Task GetDeliveries()
		{
			// The date is formatted as MM/dd/yyyy with the US culture, as in the other command
			// strings.
			await RunCommand("SelectRoute NONE XX " + DateTime.Today.ToString ("MM/dd/yyyy", App.USCultureFormat), true);
		}

		async Task RefreshDeliveries()
		{
			// A server refresh is refused while any communication activity is running.
			if(IsActivityRunning)
			{
				await App.DisplayAlertAsync(string.Empty, "Communication Activity Running" + Environment.NewLine + "Refresh Not Allowed.", "OK");
				return ;
			}

			await GetDeliveries();
		}

		/// <summary>
		/// Writes two sections: the grouped list as currently shown, then a fresh read of the
		/// database. Comparing them shows whether the displayed list is behind the stored data.
		/// </summary>
		protected override async Task<string[]> GatherDiagnosticData ()
		{
			List<string> diagData = new List<string>(await base.GatherDiagnosticData());

			diagData.Add("Delivery Data Local Storage:");
			foreach (GroupedDeliveryList groupedList in DeliveryList)
			{
				diagData.Add("Group: " + groupedList.ShortName + "-" + groupedList.LongName);

				foreach (DeliveryListItem delItem in groupedList)
				{
					diagData.Add("  Rt: "  + delItem.Delivery.Route +
						" DT: "  + delItem.Delivery.ShipDate.ToShortDateString() + " - " +
						delItem.Delivery.Location +
						" Stops: " + delItem.Delivery.NumStops.ToString() +
						" Status: " + delItem.Delivery.DeliveryStatus.ToString());						
				}
			}

			diagData.Add(string.Empty);
            diagData.Add("Current Database Info:");

            IEnumerable<Delivery> deliveries = await DeliveryPlusDB.GetAllDeliveries();

            foreach (Delivery delivery in deliveries)
            {
                diagData.Add("  Rt: "  + delivery.Route + " " +
					"DT: "  + delivery.ShipDate.ToShortDateString() + " - " +
					delivery.Location + " " +
                             "Stops: " + delivery.NumStops.ToString() +
					" Status: " + delivery.DeliveryStatus.ToString());
            }



            return diagData.ToArray();
		}

		/// <summary>
		/// Rebuilds DeliveryList from the database. Deliveries are sorted newest ship date first,
		/// and each goes into the group whose ShortName matches its "ddd d" label. For example, two
		/// deliveries on Tue 4 and one on Mon 3 give groups "Tue 4" (2 items) and then "Mon 3" (1
		/// item). Any exception returns false and leaves DeliveryList unchanged.
		/// </summary>
		async Task<bool> ReloadDeliveries ()
		{
			List<Delivery>        deliverReload  = null;
			bool                loadSuccessfull = false;

			try
			{
                deliverReload = (new List<Delivery>(await DeliveryPlusDB.GetAllDeliveries())).ToList();;

                List<GroupedDeliveryList> bob = new List<GroupedDeliveryList>();

                foreach (var delivery in deliverReload.OrderByDescending(x => x.ShipDate))
                {
                    var _groupName = delivery.ShipDate.ToString("ddd d");
                    var _groupedList = bob.FirstOrDefault(g => g.ShortName == _groupName);

                    if (_groupedList == null)
                    {
                        _groupedList = new GroupedDeliveryList
                        {
                            LongName  = "Shipping on " + delivery.ShipDate.ToString("d"),
                            ShortName = delivery.ShipDate.ToString("ddd d")
                        };
                        bob.Add(_groupedList);
                    }

                    _groupedList.Add(new DeliveryListItem (this, delivery));
                }
                DeliveryList = bob;

                // Counts every delivery read, summed across all groups.
                DeliveriesAvailableMessage = (bob == null ? 0 : deliverReload.Count()).ToString() + " deliveries available.";

				loadSuccessfull = true;
			}
			catch (Exception)
			{
			}

			return loadSuccessfull;
		}

		/// <summary>
		/// Shows the banner and arms the one-shot timer. A display time of 0 or less becomes -1,
		/// which System.Threading.Timer treats as infinite.
		/// </summary>
		void StartErrorMessageTimer ()
		{
			if(_errTimer != null)
			{
				ShowErrorMessage = true;
				_errTimer.Change (ErrorMessageDisplayTime > 0 ? ErrorMessageDisplayTime : -1, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Runs as the timer callback on a thread-pool thread, or directly from the ErrorMessage
		/// setter. ShowErrorMessage is cleared first so that the ErrorMessage setter's empty branch
		/// does not call back into this method.
		/// </summary>
		void EndErrorMessageTimer (object state)
		{
			ShowErrorMessage = false;
			ErrorMessage = string.Empty;

			_errTimer?.Change (Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Maps the result to a colour: NoError green, Canceled orange, anything else red. While no
		/// activity is running it also sets the display time, for example 7500 ms for a Canceled
		/// result.
		/// </summary>
		public void SetErrorMessage (string message, ServerCommandError result)
		{
            switch (result)
            {
                case ServerCommandError.NoError:
                    ErrorMessageColor = MvxColors.Green;
                    break;
                
                case ServerCommandError.Canceled:
                    ErrorMessageColor = MvxColors.Orange;
                    break;

                default:
                    ErrorMessageColor = MvxColors.Red;
                    break;
            }

            LastCommandError = result;

            if (!IsActivityRunning)
            {
                if (LastCommandError == ServerCommandError.NoError)
                    ErrorMessageDisplayTime = 2000;
                else
                    ErrorMessageDisplayTime = 7500;
            }

            // message must be set last as it is the trigger to display
            ErrorMessage = message;
		}

        /// <summary>
        /// Runs one server command by ID. For "Load " commands it clears stale IsDownloading flags
        /// first. After a successful run with ShowMessages set, it marks still-downloading
        /// deliveries as loaded and shows type "D" messages. It always deletes deliveries that are
        /// neither loaded nor downloading, whatever the result. It then reloads the list and
        /// reports any error or warning.
        /// </summary>
        async Task RunCommand(string command, bool ShowMessages = true)
		{
			Guid commandID = ActiveCommandRepository.CreateCommand(command);

			try
			{
                if (ShowMessages)
                    await App.ShowToast("Retrieving Data");

                // Clear IsDownloading flag before starting
                if (command.StartsWith("Load "))
                {
                    List<Delivery> dels = (await DeliveryPlusDB.GetAllDeliveries()).ToList();

                    foreach (Delivery dware in dels)
                    {
                        if (dware.IsDownloading)
                        {
                            dware.IsDownloading = false;
                            
                            await DeliveryPlusDB.SaveItemAsync(dware);
                        }
                    }
                }

                // Execute Command 
                CommandResult getRouteResult = await ActiveCommandRepository.RunCommand(commandID);

                if (command.StartsWith("Load "))
                {
                    // Check Daily Message
                    if (ShowMessages && getRouteResult.ErrorCode == ServerCommandError.NoError)
                    {
                        string dailyMessage = string.Empty;

                        try
                        {
                            foreach (Delivery dware in await DeliveryPlusDB.GetAllDeliveries())
                            {
                                if (dware.IsDownloading)
                                {
                                    dware.IsLoaded = true;
                                    dware.IsDownloading = false;

                                    await DeliveryPlusDB.SaveItemAsync(dware);
                                }
                            }

                            // Check Start of Day Messages
                            foreach (Message msg in await DeliveryPlusDB.GetMessagesOfType("D"))
                            {
                                // Joins the messages with newlines and adds no separator before
                                // the first one.
                                dailyMessage += ((dailyMessage.Length > 0 ? Environment.NewLine : string.Empty) + msg.MessageText);
                            }

                            if (!string.IsNullOrEmpty(dailyMessage))
                            {
                                await App.DisplayAlertAsync("Daily Message", dailyMessage, "OK");
                            }
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("Exceptions: " + e.Message);
                        }
                    }

                    // Purge any routes that were not loaded
                    foreach (Delivery dware in await DeliveryPlusDB.GetAllDeliveries())
                    {
                        if (!dware.IsLoaded)
                        {
                            if (!dware.IsDownloading)
                            {
                                await DeliveryPlusDB.DeleteDelivery(dware);
                            }
                        }
                    }
                }

				// This call is not awaited, so ReloadDeliveries starts without waiting for it.
				App.LoadControlFlags ();

                await ReloadDeliveries();

                // Check command status
                if (ShowMessages && getRouteResult.ErrorCode != ServerCommandError.NoError)
                {
                    await App.DisplayAlertAsync("Delivery Retrieval Error", getRouteResult.Message, "OK");
                }
                else if (ShowMessages && getRouteResult.CommandStatus == ServerCommandStatus.CompleteWithWarning)
                {
                    await App.DisplayAlertAsync("Warning", getRouteResult.Message, "OK");
                }
			}
			catch (Exception e)
			{
				// Exceptions are reported only through the activity line and are not rethrown.
				ActivityMessage = "GetRoutes:Exception: " + e.Message + ":";
			}
		}
		
		/// <summary>
		/// Shows a toast and does nothing else while activity runs. Otherwise GetCommandAsync picks
		/// an action and the switch below dispatches it. MapStops, SendDelivery and DeleteDelivery
		/// are async void, so this method can return before they finish.
		/// </summary>
		public async Task ShowDeliveryActionViewModel (Delivery delivery)
		{
			if(IsActivityRunning)
			{
                await App.ShowToast("Please wait for action to complete.");
            }
			else if(delivery != null)
			{
				ViewCommandID viewCommandID = await GetCommandAsync(null, delivery);

				switch(viewCommandID)
				{
					case ViewCommandID.Cancel :
						break;

					case ViewCommandID.DownloadDelivery :
						if (await ValidateDownloadDelivery (delivery))
							await RunCommand("Load " + delivery.Route + " " + delivery.Company + " " + delivery.ShipDate.ToString ("MM/dd/yyyy", App.USCultureFormat));
						break;

					case ViewCommandID.ViewStops :
						await ViewStops(delivery);
						break;

					case ViewCommandID.MapStops :
						MapStops(delivery);
						break;

					case ViewCommandID.SendDelivery :
						SendDelivery(delivery);
						break;

					case ViewCommandID.DeleteDelivery :
						DeleteDelivery(delivery);
						break;

					default :
                        await App.DisplayAlertAsync("Invalid Command", "Recieved invalid command", "OK");
						break;
				}
			}
		}

		/// <summary>
		/// Refuses to download sent or partly sent routes. Routes that are past Downloaded or Placeholder
		/// need a Yes, because reloading can overwrite work. Placeholder or Downloaded routes may first
		/// show the start-of-day screen if today has no status record.
		/// </summary>
		async Task<bool> ValidateDownloadDelivery (Delivery Delivery)
		{
			bool allowCommand = false;

			if(Delivery != null)
			{
				if(Delivery.IsSent || Delivery.DeliveryStatus == DeliveryStatus.Sent)
				{
					await App.DisplayAlertAsync(string.Empty, "Delivery has already been sent.  Download not allowed.", "OK");
				}
				else if(Delivery.DeliveryStatus == DeliveryStatus.PartialSent)
				{
					await App.DisplayAlertAsync(string.Empty, "Delivery has been partially sent.  Download not allowed.", "OK");
				}
				else if(!(Delivery.DeliveryStatus == DeliveryStatus.Downloaded || Delivery.DeliveryStatus == DeliveryStatus.Placeholder))
				{
					DialogButton? result = await App.DisplayAlertAsync(string.Empty, 
						string.Format ("Delivery has {0}. Download may destroy delivery information.  Download it anyway?",
							Delivery.DeliveryStatus == DeliveryStatus.DeliveryComplete ? "completed" : "started"),
						"Yes", "No");

					// Only the Yes button, reported as OKButton, allows the download. A null
					// result counts as No.
					allowCommand = result == DialogButton.OKButton;
				}
				else
				{
					// Start of Day Screen is not modal
					try
					{
						var _dailyStatus = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);

						if(App.EnableStartOfDayScreen)
						{
							// A missing record and a record with ID 0 are both treated as "no
							// status for today".
							if(_dailyStatus == null || _dailyStatus.ID == 0)
							{
								await _navigationService.Navigate<DailyStatusViewModel, BaseViewParameters, string>(new BaseViewParameters());
							}
						}
					}
					catch { }

					// The download is allowed even when the daily-status lookup or its screen
					// throws.
					allowCommand = true;
				}
			}
			else
			{
                await App.DisplayAlertAsync("Error", "No delivery found.", "OK");
			}

			return allowCommand;
		}

		/// <summary>
		/// The prompt names the delivery's progress when it is in process, partly sent or complete,
		/// and is a plain confirmation otherwise. During the delete, IsActivityRunning blocks other
		/// actions. The list reloads whether or not the user confirmed.
		/// </summary>
		async void DeleteDelivery (Delivery Delivery)
		{
			if(Delivery != null)
			{
				string prompt = string.Empty;

				if(Delivery.DeliveryStatus == DeliveryStatus.InProcess || Delivery.DeliveryStatus == DeliveryStatus.PartialSent || Delivery.DeliveryStatus == DeliveryStatus.DeliveryComplete)
					prompt = string.Format ("Delivery has {0}. Delete will destroy delivery information.  Delete it anyway?",
											Delivery.DeliveryStatus == DeliveryStatus.DeliveryComplete ? "completed" : "started");
				else
					prompt = "Are you sure you want to delete delivery " + 
						 Delivery.Route + " shipping " + 
						 Delivery.ShipDate.ToString ("d");

				DialogButton? result = await App.DisplayAlertAsync("Confirm Delete",
																   prompt,
																   "Yes", 
																   "No");
				

				if(result == DialogButton.OKButton)
				{
					try
					{
						IsActivityRunning = true;
						ActivityMessage = "Removing Delivery";

						int itemsRemoved =  await DeliveryPlusDB.DeleteDelivery (Delivery);
						await App.DisplayAlertAsync (string.Empty, string.Format ("Deleted delivery {0} shipping {1} and {2} supporting records", 
																				 Delivery.Route, 
																				 Delivery.ShipDate.ToString ("d"), 
					                                                             itemsRemoved), "OK");
					}
					catch (Exception e)
					{
                        await App.DisplayAlertAsync("Delete failed", "Exception : " + e.Message, "OK");
					}
					finally
					{
						// Runs on success and on failure, so the activity flag cannot stay set
						// after a delete.
						IsActivityRunning = false;
						ActivityMessage   = string.Empty;
					}
				}

				await ReloadDeliveries();
			}
			else
			{
                await App.DisplayAlertAsync("Error", "No delivery found.", "OK");
			}
		}

        /// <summary>
        /// Starts RunCommand on the thread pool with messages off and does not wait for or observe
        /// its result.
        /// </summary>
        private void RunCommandOnSeperateThread (string Command)
        {
            Task.Run(() => RunCommand (Command, false));
        }

		async Task ViewStops (Delivery Item)
		{
			// Start of Day Screen is not modal
			DailyStatus _dailyStatus = null;
			try
			{
				_dailyStatus = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
			}
			catch {
				_dailyStatus = null;
			}

			// The start-of-day screen opens only when it is enabled and today has no status
			// record; otherwise the result is "COMPLETE". An empty or null result from that screen
			// stops here without opening the stops list.
			string dailyStatus = App.EnableStartOfDayScreen && (_dailyStatus == null || _dailyStatus.ID == 0) ? 
                                                await _navigationService.Navigate<DailyStatusViewModel, BaseViewParameters, string>(new BaseViewParameters ()) : 
                                                "COMPLETE";

			if (!string.IsNullOrEmpty (dailyStatus)) {
				// "SENDUPDATES" in any letter case sends stop data in the background and still
				// opens the stops screen.
				if (dailyStatus.ToUpper () == "SENDUPDATES") {
					RunCommandOnSeperateThread ("SendRteData NONE XX " + DateTime.Today.ToString ("MM/dd/yyyy", App.USCultureFormat));
				}

				ViewStopsViewModel.Parameters param = new ViewStopsViewModel.Parameters ()
				{
					Company = Item.Company,
					Route = Item.Route,
					ShipDate = Item.ShipDate,
					Action = "ViewStops"
				};

				await _navigationService.Navigate<ViewStopsViewModel, ViewStopsViewModel.Parameters, string>(param);											                        
			}
		}

		async void MapStops (Delivery Item)
		{
			var param = new MapStopsViewModel.Parameters()
			{
				Company = Item.Company,
				Route = Item.Route, 
				ShipDate = Item.ShipDate,
				AllowViewButton = true,
				Action = "ShowMap"
			};

			// Give us a chance to ask for access to location
			try {
				// Asks for location permission before showing the map; any failure is ignored and
				// the map opens anyway.
				await MvvmCross.Mvx.IoCProvider.Resolve<IMapService>().RequestLocationAccess();
			}
			catch {}

			var result = await _navigationService.Navigate<MapStopsViewModel, MapStopsViewModel.Parameters, MapStopsViewModel.Parameters>(param);
			if (result != null) {
				Delivery _curDel = await  DeliveryPlusDB.GetDelivery(result.Company, result.Route, result.ShipDate);
				// Opens the stops list only when the map returns a ViewStops action in any letter
				// case and the delivery is still in the database.
				if (_curDel != null && result.Action.ToUpper () == "VIEWSTOPS") 
					await ViewStops (_curDel);
			}
		}

		async void SendDelivery (Delivery Item)
		{
			// Skips the end-of-day checklist only when a "DisableEndOfDayScreen" control exists
			// with bValue true. Otherwise only a checklist result of "Saved" lets sending
			// continue.
			Control _noEodCheck = await DeliveryPlusDB.GetControl("DisableEndOfDayScreen");
			bool _bOkToContinue = true;

			if(_noEodCheck == null || !_noEodCheck.bValue)
			{
				string _retString = await _navigationService.Navigate<EndOfDayChecklistViewModel, BaseViewParameters, string>(new BaseViewParameters());

				await Task.Delay(100);

				_bOkToContinue = !string.IsNullOrEmpty(_retString) && _retString == "Saved";
			}

			if(_bOkToContinue)
			{
				var param = new DeliveryPlus.Core.ViewModels.SendDeliveryViewModel.Parameters ();
				param.Deliveries = new List<Delivery> ();

				// A null Item, as passed by ShowSendDeliveryCommand, sends an empty delivery list
				// to the send screen.
				if (Item != null)
					param.Deliveries.Add (Item);

				await _navigationService.Navigate<SendDeliveryViewModel, SendDeliveryViewModel.Parameters, SendDeliveryViewModel.Parameters>(param);

				// After the send screen returns, RefreshDeliveries fetches from the server again,
				// unless an activity is running.
				await RefreshDeliveries ();
			}
		}

		/// <summary>
		/// ShortName is the grouping key used by ReloadDeliveries; LongName is the longer "Shipping
		/// on" label.
		/// </summary>
		public class GroupedDeliveryList : List<DeliveryListItem>
		{
			public string LongName  { get; set; }
			public string ShortName { get; set; }

			public GroupedDeliveryList (IEnumerable<DeliveryListItem> collection) : base(collection) {}

			public GroupedDeliveryList() {}
		}

		/// <summary>
		/// Wraps one delivery for a list row; both commands call back into the owning view model.
		/// </summary>
		public class DeliveryListItem
		{
			public DeliveryListItem (MainViewModel parent, Delivery delivery)
			{
				Delivery = delivery;

				ShowCommand = new MvxCommand(async () => await parent.ShowDeliveryActionViewModel(this.Delivery));
				DownloadCommand = new MvxCommand(async () => await parent.DowloadRoute(Delivery));
			}

			public Delivery 		Delivery  	   	{ get; private set; }
			public ICommand 		ShowCommand    	{ get; private set; }
			public ICommand 		DownloadCommand	{ get; private set; }
			/// <summary>
			/// Green when loaded, red while downloading but not loaded, and white otherwise.
			/// </summary>
			public MvxColor 		DownloadStatusColor { get {
					if (!Delivery.IsLoaded) {
						return !Delivery.IsDownloading ? MvxColors.White : MvxColors.Red;
					} else
						return MvxColors.Green;
				}
			}
		}

		public override void Prepare (BaseViewParameters parameter)
		{
			// Arms the stretch timer before Initialize runs. InitializePage then sees a non-null
			// _stretchTimer and does not create a second one.
			if (App.EnableStretch && App.StretchInterval > 0)
			{
				_stretchTimer = new Timer (StretchTimer, null, App.StretchInterval * 1000, Timeout.Infinite);
			}
		}

		public override Task Initialize ()
		{
			// The base Initialize result is not awaited; the returned task is the InitializePage
			// task.
			base.Initialize ();

			return (this.InitializePage ());
		}

		/// <summary>
		/// Runs on a thread-pool thread and re-arms itself each time. The default is to check again
		/// in 60 s. When no delivery is in progress and StretchInterval seconds have passed since
		/// the last reminder, it blocks on the reminder screen until it returns, records the time
		/// and waits one full interval. For example, an interval of 1800 gives the next check
		/// 1,800,000 ms later.
		/// </summary>
		private void StretchTimer (object state)
		{
			int recheckTime = 60000;

			if(!App.DeliveryInProgress) 
			{
				if (App.LastStretchTime.AddSeconds (App.StretchInterval) < DateTime.Now) 
				{
					recheckTime = App.StretchInterval * 1000;
					_ = _navigationService.Navigate<StretchReminderViewModel, BaseViewParameters, object>(new BaseViewParameters()).Result;

					App.LastStretchTime = DateTime.Now;
				}
			}

			_stretchTimer.Change (recheckTime, Timeout.Infinite);
		}

		/// <summary>
		/// Runs a Load for the delivery only when it is not yet loaded. Unlike the action-menu
		/// path, this skips ValidateDownloadDelivery.
		/// </summary>
		async Task DowloadRoute (Delivery delivery)
		{
			if (!delivery.IsLoaded) {
				await RunCommand("Load " + delivery.Route + " " + delivery.Company + " " + delivery.ShipDate.ToString ("MM/dd/yyyy", App.USCultureFormat));
			}
		}
	}
}
