/*
 * Drives the end-of-day checklist for today. Initialize loads today's DailyStatus into the
 * properties, or uses defaults when there is none. It then works out the expected cash, check
 * count and check total from payments posted on loaded, unsent deliveries. Saving first collects a
 * signature from the view through an interaction, checks the entries, asks for a Yes on each
 * mismatch with the expected figures, and writes the record back. On success it closes with the
 * result "Saved".
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeliveryPlus.Core.ViewModels
{
	public class EndOfDayChecklistViewModel : BaseViewModel<BaseViewParameters, string>
	{
		private string _headerText;

		/// <summary>
		/// The field may hold a time of day until the constructor sets it, but Date always returns
		/// only the day part.
		/// </summary>
		private DateTime _date = DateTime.Now;
		private bool _isPaperworkTurnedIn;
		private bool _isReportSigned;
		private bool _isVehicleFueled;
		private double _cashCollected;
		private int _checksCollected;
		private double _checkAmtCollected;
		private double _expectedCash;
		private int _expectedCheckCnt;
		private double _expectedCheckAmt;
		/// <summary>
		/// Raised to the view to capture a signature, and the view answers through the callback
		/// carried in the parameters.
		/// </summary>
		private MvxInteraction<SignStopViewModel.GetSignatureDataParameters> _getSignatureDataInteraction = new MvxInteraction<SignStopViewModel.GetSignatureDataParameters>();
		private string _signatureData = string.Empty;
		private DateTime _signatureTime = DateTime.MinValue;

		private MvxCommand _validateAndSaveCommand;

		/// <summary>
		/// Compared by day only, so setting another time on the same day raises no change.
		/// </summary>
		public DateTime Date
		{
			get => _date.Date;
			set
			{
				if (_date.Date != value.Date)
				{
					_date = value.Date;
					RaisePropertyChanged(() => Date);
				}
			}
		}

		#region Interactions
		public IMvxInteraction<SignStopViewModel.GetSignatureDataParameters> GetSignatureDataInteraction
		{
			get { return _getSignatureDataInteraction; }
		}
		#endregion

		#region Properties
		public string HeaderText { get => _headerText; private set => SetProperty(ref _headerText, value); }

		public bool IsPaperworkTurnedIn
		{ get { return _isPaperworkTurnedIn; }
			set
			{
				if (_isPaperworkTurnedIn != value)
				{
					_isPaperworkTurnedIn = value;
					RaisePropertyChanged(() => IsPaperworkTurnedIn);
					// IsPaperworkInSafe is the negation of this flag, so its change has to be
					// raised here as well.
					RaisePropertyChanged(() => IsPaperworkInSafe);
				}
			}
		}

		public bool IsPaperworkInSafe
		{
			get { return !IsPaperworkTurnedIn; }
		}

		public bool IsReportSigned
		{
			get => _isReportSigned;
			set => SetProperty(ref _isReportSigned, value);
		}

		public bool IsVehicleFueled
		{
			get => _isVehicleFueled;
			set => SetProperty(ref _isVehicleFueled, value);
		}

		public double CashCollected
		{
			get => _cashCollected;
			set => SetProperty(ref _cashCollected, value);
		}

		public int ChecksCollected
		{
			get => _checksCollected;
			set => SetProperty(ref _checksCollected, value);
		}

		public double CheckAmtCollected
		{
			get => _checkAmtCollected;
			set => SetProperty(ref _checkAmtCollected, value);
		}

		public string SignatureData
		{
			get => _signatureData;
			set
			{
				if (_signatureData != value)
				{
					_signatureData = value;
					RaisePropertyChanged(() => SignatureData);
					// Any change of signature stamps the current time. Initialize therefore sets
					// SignatureTime after SignatureData so the stored time is kept.
					SignatureTime = DateTime.Now;
				}
			}
		}

		public DateTime SignatureTime
		{
			get => _signatureTime;
			set => SetProperty(ref _signatureTime, value);
		}

		public double ExpectedCash
		{
			get => _expectedCash;
			set => SetProperty(ref _expectedCash, value);
		}



		public int ExpectedCheckCnt
		{
			get => _expectedCheckCnt;
			set => SetProperty(ref _expectedCheckCnt, value);
		}

		public double ExpectedCheckAmt
		{
			get => _expectedCheckAmt;
			set => SetProperty(ref _expectedCheckAmt, value);
		}


		#endregion

		#region Commands
		public ICommand ValidateAndSaveCommand
		{
			get
			{
				_validateAndSaveCommand = _validateAndSaveCommand ?? new MvxCommand(() => ValidateAndSave());  
				return _validateAndSaveCommand;
			}
		}
		#endregion

		public EndOfDayChecklistViewModel(IMvxNavigationService navigationService) : base(navigationService)
		{
			Date = DateTime.Today;
			// HeaderText is built once from the day set just above and does not follow later
			// changes to Date.
			HeaderText = "EOD Checklist for " + Date.ToString("d");
		}

		public override void Prepare(BaseViewParameters parameter)
		{
		}

		public override async Task Initialize()
		{
			try
			{
				var status = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
				if (status == null)
				{
					// Defaults used when today has no record, including the inspection flags that
					// this view model does not show.
					status = new DailyStatus
					{
						Date = Date,
						IsAirSystemOK = true,
						IsGlassBodyOK = true,
						IsMechanicalOK = true,
						IsRefrigerationOK = true,
						IsTractorTiresOK = true,
						IsTrailerLightsOK = true,
						IsTrailerTiresOK = true,
						IsVehicleFueled = false,
						IsReportSigned = false,
						CashCollected = 0,
						ChecksCollected = 0,
						CheckAmtCollected = 0,
						IsPaperworkTurnedIn = false,
						SignatureData = string.Empty,
						SignatureTime = DateTime.Now,

					};
				}
				IsVehicleFueled = status.IsVehicleFueled;
				IsReportSigned = status.IsReportSigned;
				CashCollected = status.CashCollected;
				ChecksCollected = status.ChecksCollected;
				CheckAmtCollected = status.CheckAmtCollected;
				IsPaperworkTurnedIn = status.IsPaperworkTurnedIn;
				SignatureData = status.SignatureData;
				SignatureTime = status.SignatureTime;

			}
			catch
			{

			}

			int checkCnt = 0;
			double cashAmt = 0;
			double checkAmt = 0;
			try
			{
				var loadeddeliveries = await DeliveryPlusDB.GetAllDeliveries();
				// Only deliveries that are loaded and not yet sent count toward the expected
				// figures.
				foreach (var delivery in loadeddeliveries.Where(x=>x.IsLoaded && !x.IsSent))
				{
					var deltails = await DeliveryPlusDB.GetStopsForDelivery(delivery.Company, delivery.ShipDate.Date, delivery.Route);
					foreach (var det in deltails)
					{
						// Only posted payments count, and each non-empty check id adds one check
						// and its amount. For example, cash 20 with only Check1ID set at 50 adds
						// cash 20, one check and 50.
						if (det.IsPaymentPosted)
						{
							cashAmt += det.PayCashAmt;

							if (!string.IsNullOrEmpty(det.Check1ID))
							{
								checkCnt++;
								checkAmt += det.PayCheck1Amt;
							}
							if(!string.IsNullOrEmpty(det.Check2ID))
							{
								checkCnt++;
								checkAmt += det.PayCheck2Amt;
							}
						}
					}
				}
			}
			catch 
			{
				//ignore it
			}

			// Written even after an exception, holding whatever was added up before it.
			ExpectedCash = cashAmt;
			ExpectedCheckAmt = checkAmt;
			ExpectedCheckCnt = checkCnt;
		}

		/// <summary>
		/// The returned task completes only when the view invokes SetSignatureDataCallback with the
		/// captured data.
		/// </summary>
		private Task<string> GetSignatureData()
		{
			var tcs = new TaskCompletionSource<string>();

			var interactionHandler = new SignStopViewModel.GetSignatureDataParameters
			{
				SetSignatureDataCallback = (sigData) =>
				{
					tcs.SetResult(sigData);
				}
			};
			_getSignatureDataInteraction.Raise(interactionHandler);

			return tcs.Task;
		}	//GetSignatureData()

		
		private async void ValidateAndSave()
		{
			bool continueSave = true;

			// The signature is taken before validation, so SignatureData, and SignatureTime if the
			// data changed, are updated even when a check below fails.
			SignatureData = await GetSignatureData();

			// Only the first failing check is shown and nothing is saved. The order is negative
			// amounts, a check total without a count, a count without a total, then a missing
			// signature.
			if (CashCollected < 0 || ChecksCollected < 0 || CheckAmtCollected < 0)
			{
				await App.DisplayAlertAsync(string.Empty, "Amounts must be positive.", "OK");
			}
			else if (CheckAmtCollected != 0 && ChecksCollected == 0)
			{
				await App.DisplayAlertAsync(string.Empty, "Please enter the number of checks received.", "OK");
			}
			else if (CheckAmtCollected == 0 && ChecksCollected != 0)
			{
				await App.DisplayAlertAsync(string.Empty, "Please enter the total of all of checks received.", "OK");
			}
			else if (string.IsNullOrEmpty(SignatureData))
			{
				await App.DisplayAlertAsync(string.Empty, "Signature is required.", "OK");
			}
			else
			{
				// Each figure is compared exactly, and a No stops the later prompts. For example,
				// 120.00 expected against 100.00 entered asks for a Yes.
				if (CashCollected != ExpectedCash)
				{
					var yn = await App.DisplayAlertAsync("Entry Mismatch",
															string.Format("Expected {0:s} cash, accept {1:s} anyway?",
																			ExpectedCash.ToString("C"),
																			CashCollected.ToString("C")),
															"Yes",
															"No");
					continueSave = (yn == DialogButton.OKButton);
				}

				if (continueSave && CheckAmtCollected != ExpectedCheckAmt)
				{
					var yn = await App.DisplayAlertAsync("Entry Mismatch",
															string.Format("Expected {0:s} check amount, accept {1:s} anyway?",
																			ExpectedCheckAmt.ToString("C"),
																			CheckAmtCollected.ToString("C")),
															"Yes",
															"No");
					continueSave = (yn == DialogButton.OKButton);
				}
				
				if (continueSave && ChecksCollected != ExpectedCheckCnt)
				{
					var yn = await App.DisplayAlertAsync("Entry Mismatch",
															string.Format("Expected {0} checks, accept {1} anyway?",
																			ExpectedCheckCnt,
																			ChecksCollected),
															"Yes",
															"No");
					continueSave = (yn == DialogButton.OKButton);
				}

				if (continueSave)
				{
					// Re-read just before saving, and created with the same defaults as Initialize
					// when today has no record.
					var record = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);
					if (record == null)
					{
						record = new DailyStatus
						{
							Date = Date,
							IsAirSystemOK = true,
							IsGlassBodyOK = true,
							IsMechanicalOK = true,
							IsRefrigerationOK = true,
							IsTractorTiresOK = true,
							IsTrailerLightsOK = true,
							IsTrailerTiresOK = true,
							IsVehicleFueled = false,
							IsReportSigned = false,
							CashCollected = 0,
							ChecksCollected = 0,
							CheckAmtCollected = 0,
							IsPaperworkTurnedIn = false,
							SignatureData = string.Empty,
							SignatureTime = DateTime.Now,

						};
					}

					record.IsVehicleFueled = IsVehicleFueled;
					record.IsReportSigned = IsReportSigned;
					record.CashCollected = CashCollected;
					record.ChecksCollected = ChecksCollected;
					record.CheckAmtCollected = CheckAmtCollected;
					record.IsPaperworkTurnedIn = IsPaperworkTurnedIn;
					record.SignatureData = SignatureData;
					record.SignatureTime = SignatureTime;

					// The return value is set only after the save completes, and then the screen
					// closes.
					await DeliveryPlusDB.SaveItemAsync(record, false);
					SetReturnValue("Saved");
					await CallClose();

				}

			}

		}

	}
}
