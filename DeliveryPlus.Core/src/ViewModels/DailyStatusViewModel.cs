/*
 * Shows and edits today's pre-trip vehicle check: seven inspected items, each with a pass flag and
 * a comment, plus free-form notes. Initialize loads today's DailyStatus record, or builds an
 * unsaved default, and wraps each item in a DailyStatusListItem the view binds to. OKCommand runs
 * SaveAndClose, which rereads the record and compares it with the edited items. It writes the
 * record and a "DayStart" status update only when the record is missing or something differs. The
 * view closes with "SendUpdates" when something was saved and "ViewStops" otherwise.
 */
using System;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using MvvmCross.Commands;
using System.Windows.Input;
using System.ComponentModel;
using DeliveryPlus.Core.DBServices.Models;
using MvvmCross.Plugin.Color;
using MvvmCross.UI;

namespace DeliveryPlus.Core.ViewModels
{
    public class DailyStatusViewModel : BaseViewModel<BaseViewParameters, string>
    {
        /// <summary>
        /// Bindable row for one inspected item. It is also the in-memory copy that SaveAndClose
        /// writes back and DailyDataSame compares.
        /// </summary>
        public class DailyStatusListItem : INotifyPropertyChanged
        {
            private bool _isOK;
            private string _message;

            public string Description { get; set; }
            public bool IsOK
            {
                get
                {
                    return _isOK;
                }
                set
                {
                    if (_isOK != value)
                    {
                        _isOK = value;
                        OnPropertyChanged("IsOK");
                        // ProblemBackgroundColor is computed from IsOK, so its change is raised
                        // together with IsOK.
                        OnPropertyChanged("ProblemBackgroundColor");
                    }
                }
            }

            public string Message
            {
                get
                {
                    return _message;
                }
                set
                {
                    // Unlike IsOK, the change is raised even when the value is unchanged.
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }

            private void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
            }

            /// <summary>
            /// Red when the item failed or is not yet checked, green when it passed.
            /// </summary>
            public MvxColor ProblemBackgroundColor
            {
                get
                {
                    if (!IsOK)
                    {
                        return MvxColors.Red;
                    }
                    return MvxColors.Green;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }


        /// <summary>
        /// Saved into the record's OtherComment field.
        /// </summary>
        private string _notes;
        public string Notes
        {
            get => _notes;
            private set => SetProperty(ref _notes, value);
        }

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            private set => SetProperty(ref _headerText, value);
        }

        private DailyStatusListItem _tractorTires;

        public DailyStatusListItem TractorTires
        {
            get
            {
                return _tractorTires;
            }
            private set
            {
                SetProperty(ref _tractorTires, value);
            }
        }

        private DailyStatusListItem _trailerLights;

        public DailyStatusListItem TrailerLights
        {
            get { return _trailerLights; }
            private set
            {
                SetProperty(ref _trailerLights, value);
            }
        }


        private DailyStatusListItem _trailerTires;

        public DailyStatusListItem TrailerTires
        {
            get
            {
                return _trailerTires;
            }
            private set
            {
                SetProperty(ref _trailerTires, value);
            }
        }

        private DailyStatusListItem _airSystem;

        public DailyStatusListItem AirSystem
        {
            get
            {
                return _airSystem;
            }
            private set
            {
                SetProperty(ref _airSystem, value);
            }
        }

        private DailyStatusListItem _glassBody;

        public DailyStatusListItem GlassBody
        {
            get
            {
                return _glassBody;
            }
            private set
            {
                SetProperty(ref _glassBody, value);
            }

        }

        private DailyStatusListItem _refrigeration;

        public DailyStatusListItem Refrigeration
        {
            get
            {
                return _refrigeration;
            }
            private set
            {
                SetProperty(ref _refrigeration, value);
            }
        }

        private DailyStatusListItem _mechanical;

        public DailyStatusListItem Mechanical
        {
            get
            {
                return _mechanical;
            }
            private set
            {
                SetProperty(ref _mechanical, value);
            }
        }

        public DailyStatusViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // Uses the short date format of the current culture.
            HeaderText = "Daily Status for " + DateTime.Today.ToString("d");
        }

        /// <summary>
        /// Nothing to prepare; all loading happens in Initialize.
        /// </summary>
        public override void Prepare(BaseViewParameters parameter)
        {
        }

        public async override Task Initialize()
        {
            DailyStatus dayStatus = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);

            // A day with no saved record starts with every item marked not OK and no comments, so
            // all rows show red until the driver passes them. This default is not saved here.
            if (dayStatus == null)
            {
                dayStatus = new DailyStatus()
                {
                    Date = DateTime.Today,
                    IsAirSystemOK = false,
                    IsGlassBodyOK = false,
                    IsMechanicalOK = false,
                    IsRefrigerationOK = false,
                    IsTractorTiresOK = false,
                    IsTrailerLightsOK = false,
                    IsTrailerTiresOK = false,
                    IsVehicleFueled = false,
                    IsReportSigned = false,
                    CashCollected = 0.0,
                    ChecksCollected = 0,
                    CheckAmtCollected = 0.0,
                    IsPaperworkTurnedIn = false,
                    SignatureData = string.Empty,
                    SignatureTime = DateTime.MinValue,
                };
            }

            // Each row is filled from the matching flag and comment on the record; SaveAndClose
            // copies them back in the same pairs.
            TractorTires = new DailyStatusListItem()
            { Description = "Tractor Tires", IsOK = dayStatus.IsTractorTiresOK, Message = dayStatus.TractorTiresComment };
            TrailerLights = new DailyStatusListItem()
            { Description = "Trailer Lights", IsOK = dayStatus.IsTrailerLightsOK, Message = dayStatus.TrailerLightsComment };
            TrailerTires = new DailyStatusListItem()
            { Description = "Trailer Tires", IsOK = dayStatus.IsTrailerTiresOK, Message = dayStatus.TrailerTiresComment };
            AirSystem = new DailyStatusListItem()
            { Description = "Air System", IsOK = dayStatus.IsAirSystemOK, Message = dayStatus.AirSystemComment };
            GlassBody = new DailyStatusListItem()
            { Description = "Glass/Body", IsOK = dayStatus.IsGlassBodyOK, Message = dayStatus.GlassBodyComment };
            Refrigeration = new DailyStatusListItem()
            { Description = "Refrigeration", IsOK = dayStatus.IsRefrigerationOK, Message = dayStatus.RefrigerationComment };
            Mechanical = new DailyStatusListItem()
            { Description = "Mechanical", IsOK = dayStatus.IsMechanicalOK, Message = dayStatus.MechanicalComment };
            Notes = dayStatus.OtherComment;
        }

        /// <summary>
        /// A new command object is returned on every read.
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await SaveAndClose();
                });
            }
        }

        /// <summary>
        /// Rereads today's record instead of reusing the one from Initialize, so the check compares
        /// against what is stored now. When nothing differs, no write happens and the view still
        /// closes.
        /// </summary>
        private async Task SaveAndClose()
        {
            bool createdStatus = false;
            bool sendUpdates = false;
            DailyStatus dayStatus = await DeliveryPlusDB.GetDailyStatus(DateTime.Today);

            // A missing record is always saved, even if the driver changed nothing, because the
            // record from Initialize was never stored.
            if ((dayStatus == null) || (!DailyDataSame(dayStatus)))
            {
                if (dayStatus == null)
                {
                    createdStatus = true;
                    // The pass flags set here are overwritten below by the values from the rows;
                    // only Date and the payment, fuel and signature defaults remain as given.
                    dayStatus = new DailyStatus()
                    {
                        Date = DateTime.Today,
                        IsAirSystemOK = true,
                        IsGlassBodyOK = true,
                        IsMechanicalOK = true,
                        IsRefrigerationOK = true,
                        IsTractorTiresOK = true,
                        IsTrailerLightsOK = true,
                        IsTrailerTiresOK = true,
                        IsVehicleFueled = false,
                        IsReportSigned = false,
                        CashCollected = 0.0,
                        ChecksCollected = 0,
                        CheckAmtCollected = 0.0,
                        IsPaperworkTurnedIn = false,
                        SignatureData = string.Empty,
                        SignatureTime = DateTime.MinValue,
                    };
                }

                dayStatus.AirSystemComment = AirSystem.Message;
                dayStatus.IsAirSystemOK = AirSystem.IsOK;
                dayStatus.GlassBodyComment = GlassBody.Message;
                dayStatus.IsGlassBodyOK = GlassBody.IsOK;
                dayStatus.MechanicalComment = Mechanical.Message;
                dayStatus.IsMechanicalOK = Mechanical.IsOK;
                dayStatus.RefrigerationComment = Refrigeration.Message;
                dayStatus.IsRefrigerationOK = Refrigeration.IsOK;
                dayStatus.TractorTiresComment = TractorTires.Message;
                dayStatus.IsTractorTiresOK = TractorTires.IsOK;
                dayStatus.TrailerTiresComment = TrailerTires.Message;
                dayStatus.IsTrailerTiresOK = TrailerTires.IsOK;
                dayStatus.TrailerLightsComment = TrailerLights.Message;
                dayStatus.IsTrailerLightsOK = TrailerLights.IsOK;
                dayStatus.OtherComment = Notes;
                // The record is saved first, then a "DayStart" status update with no stop, invoice
                // or route. Its text says "Started" for a new record and "Updated" for an edited
                // one, stamped with the local time.
                await DeliveryPlusDB.SaveItemAsync(dayStatus);
                // Add Status Update
                await DeliveryPlusDB.SaveItemAsync<StopStatusUpdate>(new StopStatusUpdate()
                {
                    Company = string.Empty,
                    ShipDate = dayStatus.Date,
                    Route = string.Empty,
                    StopNumber = 0,
                    StatusUpdateType = "DayStart",
                    StatusUpdateText = $"{(createdStatus ? "Started" : "Updated")} day @ {DateTime.Now.ToString()}",
                    StatusUpdateTime = DateTime.Now,
                    Invoice = string.Empty,
                    LineNumber = 0
                });
                sendUpdates = true;
            }
            // The caller receives "SendUpdates" only when both writes above ran, and "ViewStops"
            // otherwise.
            SetReturnValue(sendUpdates ? "SendUpdates" : "ViewStops");
            await CallClose();
        }

        /// <summary>
        /// True only when all seven flags, all seven comments and the notes match. Strings compare
        /// by value, so a null comment and an empty one count as different.
        /// </summary>
        private bool DailyDataSame(DailyStatus dayStatus)
        {
            return (dayStatus.AirSystemComment == AirSystem.Message) &&
            (dayStatus.IsAirSystemOK == AirSystem.IsOK) &&
            (dayStatus.GlassBodyComment == GlassBody.Message) &&
            (dayStatus.IsGlassBodyOK == GlassBody.IsOK) &&
            (dayStatus.MechanicalComment == Mechanical.Message) &&
            (dayStatus.IsMechanicalOK == Mechanical.IsOK) &&
            (dayStatus.RefrigerationComment == Refrigeration.Message) &&
            (dayStatus.IsRefrigerationOK == Refrigeration.IsOK) &&
            (dayStatus.TractorTiresComment == TractorTires.Message) &&
            (dayStatus.IsTractorTiresOK == TractorTires.IsOK) &&
            (dayStatus.TrailerTiresComment == TrailerTires.Message) &&
            (dayStatus.IsTrailerTiresOK == TrailerTires.IsOK) &&
            (dayStatus.TrailerLightsComment == TrailerLights.Message) &&
            (dayStatus.IsTrailerLightsOK == TrailerLights.IsOK) &&
            (dayStatus.OtherComment == Notes);
        }

    }
}
