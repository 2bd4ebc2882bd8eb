/*
 * Lets the user pick what happens next to one delivery, found by the company, route and ship date
 * handed to Prepare. Initialize loads that delivery from DeliveryPlusDB, and the CurrentDelivery
 * setter derives the prompt text and the download flags from it. View, map and the download path
 * close the screen through ActivateCommand, which hands back a Parameters naming the delivery and
 * the chosen action. Download and delete first check the delivery's status and may ask for a Yes.
 * Prepare has to run before Initialize, because the lookup uses the keys it stores.
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeliveryPlus.Core.ViewModels
{
	/// <summary>
	/// Parameters is both the input and the result type: on the way in only the three keys are
	/// read, and on the way out Action is also set.
	/// </summary>
	internal class DeliveryActionViewModel : BaseViewModel<DeliveryActionViewModel.Parameters, DeliveryActionViewModel.Parameters>
	{
		/// <summary>
		/// Stays null if Initialize's lookup throws, and every command then either shows "No
		/// delivery found." or does nothing.
		/// </summary>
		private Delivery _currentDelivery = null;
		private bool _isDownloadAvailable;
		private bool _isDownloaded;
		private string _mainText;


		public class Parameters : BaseViewParameters
		{
			public string Company { get; set; }
			public string Route { get; set; }
			public DateTime ShipDate { get; set; }
			public string Action { get; set; }
		}

		public string Company { get; private set; }

		public string Route { get; private set; }

		public DateTime ShipDate { get; private set; }

		public DeliveryActionViewModel(IMvxNavigationService navigationService) : base(navigationService)
		{
		}

		#region Properties
		
		public Delivery CurrentDelivery
		{
			get => _currentDelivery;

			// Only a change of reference does any work, and a null value raises the change but
			// leaves MainText and both flags as they were.
			private set
			{
				if (_currentDelivery != value)
				{
					_currentDelivery = value;
					RaisePropertyChanged(() => CurrentDelivery);

					if (value != null)
					{
						MainText = string.Format("What would you like to do with delivery {0} to {1} shipping on {2}?",
							value.Route, value.Location, value.ShipDate.ToString("d"));

						// For example, IsSent false with status InProcess gives true, while status
						// PartialSent or Sent gives false whatever IsSent holds.
						IsDownloadAvailable = !(value.IsSent)
							&& (value.DeliveryStatus != DeliveryPlus.Core.Enums.DeliveryStatus.Sent)
							&& (value.DeliveryStatus != DeliveryPlus.Core.Enums.DeliveryStatus.PartialSent);

						IsDownloaded = value.IsLoaded;
					}
				}
			}
		}

		public bool IsDownloadAvailable
		{
			get { return _isDownloadAvailable; }
			// Unlike MainText, this raises a change on every set, even when the value is the same.
			private set
			{
				_isDownloadAvailable = value;
				RaisePropertyChanged(() => IsDownloadAvailable);
			}
		}

		public bool IsDownloaded
		{
			get { return _isDownloaded; }
			private set
			{
				_isDownloaded = value;
				RaisePropertyChanged(() => IsDownloaded); 
			}
		}

		public string MainText
		{
			get { return _mainText; }
			private set
			{
				if (_mainText != value)
				{
					_mainText = value;
					RaisePropertyChanged(() => MainText);
				}
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// None of these commands has a CanExecute, so each handler checks CurrentDelivery itself.
		/// </summary>
		public ICommand DeleteCommand => new MvxCommand(() =>
		{
			DeleteDelivery();
		});

		public ICommand ViewStopsCommand => new MvxCommand(() =>
		{
			ActivateCommand("ViewStops");
		});

		public ICommand MapStopsCommand => new MvxCommand(() =>
		{
			ActivateCommand("MapStops");
		});

		public ICommand DownloadStopsCommand => new MvxCommand(() =>
		{
			DownloadDelivery();
		});

		#endregion

		/// <summary>
		/// A started or completed delivery needs a Yes before downloading over it; a Downloaded or
		/// Placeholder one goes straight through. With no delivery, or on a refusal, nothing is
		/// returned and the screen stays open.
		/// </summary>
		private async void DownloadDelivery()
		{
			// Stays false on every path except a Yes or a Downloaded or Placeholder status, so the
			// sent alerts, the missing delivery and a No all leave the screen open.
			bool allowCommand = false;

			if (CurrentDelivery != null)
			{
				if (CurrentDelivery.IsSent
					|| (CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.Sent))
				{
					await App.DisplayAlertAsync(string.Empty, "Delivery has already been sent.  Download not allowed.", "OK", "","");
				}
				else if (CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.PartialSent)
				{
					await App.DisplayAlertAsync(string.Empty, "Portions of delivery have already been sent.  Download not allowed.",
						"OK");
				}
				else if ((CurrentDelivery.DeliveryStatus != DeliveryPlus.Core.Enums.DeliveryStatus.Downloaded)
					&& (CurrentDelivery.DeliveryStatus != DeliveryPlus.Core.Enums.DeliveryStatus.Placeholder))
				{
					var yn = await App.DisplayAlertAsync(string.Empty,
						string.Format("Delivery has {0}. Download may destroy delivery information.  Download it anyway?",
										CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.DeliveryComplete
											? "completed"
											: "started"
									 ),
						"Yes",
						"No");
					// Only an OKButton result counts as consent, and any other answer blocks the
					// download.
					allowCommand = (yn == Services.DialogButton.OKButton);
				}
				else
				{
					allowCommand = true;
				}
			}
			else
			{
				await App.DisplayAlertAsync("Error", "No delivery found.", "OK", "","");
			}
		
			if (allowCommand)
			{
				ActivateCommand("DownloadStops");
			}
		}

		/// <summary>
		/// Builds a confirmation that depends on the status, deletes through DeliveryPlusDB on a
		/// Yes, reports the count of removed records and then closes with the action "Delete".
		/// </summary>
		private async void DeleteDelivery()
		{
			if (CurrentDelivery != null)
			{
				string confirmmessage;

				// InProcess and PartialSent say "started" and DeliveryComplete says "completed".
				// Every other status, Sent included, gets the plain question below.
				if ((CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.InProcess)
					|| (CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.PartialSent)
					|| (CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.DeliveryComplete))
				{
					confirmmessage = string.Format("Delivery has {0}. Delete will destroy delivery information.  Delete it anyway?",
													CurrentDelivery.DeliveryStatus == DeliveryPlus.Core.Enums.DeliveryStatus.DeliveryComplete
													? "completed"
													: "started"
												  );
				}
				else
				{
					confirmmessage = "Are you sure you want to delete delivery " +
										CurrentDelivery.Route +
										" shipping " +
										CurrentDelivery.ShipDate.ToString("d");
				}
				var yn = await App.DisplayAlertAsync("Confirm Delete",
													 confirmmessage,
													 "Yes",
													 "No");

				if (yn == Services.DialogButton.OKButton)
				{
					try
					{
						// The message after the await still reads Route and ShipDate from the
						// in-memory CurrentDelivery object, and cnt is reported as the number of
						// supporting records.
						var cnt = await DeliveryPlusDB.DeleteDelivery(CurrentDelivery);

						await App.DisplayAlertAsync(string.Empty,
													string.Format("Deleted delivery {0} shipping {1} and {2} supporting records",
																	CurrentDelivery.Route,
																	CurrentDelivery.ShipDate.ToString("d"),
																	cnt),
													"OK");

						// Reached only after a delete that did not throw. On an exception the
						// catch shows the message and the screen stays open.
						ActivateCommand("Delete");
					}
					catch (Exception ex)
					{
						await App.DisplayAlertAsync("Delete failed", "Exception : " + ex.Message, "OK", "","");
					}
				}
			}
			else
			{
				await App.DisplayAlertAsync("Error", "No delivery found.", "OK", "","");
			}
		}

		/// <summary>
		/// Does nothing when there is no delivery. The returned keys come from the loaded delivery,
		/// not from the values passed to Prepare, and SetReturnValue runs before CallClose so the
		/// caller gets them.
		/// </summary>
		private void ActivateCommand(string Command)
		{
			if (CurrentDelivery != null)
			{
				var returnValue = new Parameters
				{
					Company = CurrentDelivery.Company,
					Route = CurrentDelivery.Route,
					ShipDate = CurrentDelivery.ShipDate,
					Action = Command
				};
				SetReturnValue(returnValue);
				CallClose();
			}

		}

		public override void Prepare(Parameters parameter)
		{
			Company = parameter.Company;
			Route = parameter.Route;
			ShipDate = parameter.ShipDate;
		}

		public override async Task Initialize()
		{
			try
			{
				// Any exception leaves CurrentDelivery null, so the screen shows no text and the
				// commands do nothing useful.
				CurrentDelivery = await DeliveryPlusDB.GetDelivery(Company, Route, ShipDate);
			}
			catch
			{
				// ignore it...just don't show record
			} 
		}
	}
}
