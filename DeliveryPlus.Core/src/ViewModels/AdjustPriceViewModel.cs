/*
 * Screen logic for recording a price adjustment or an "out" (short delivery) on one invoice line
 * of a delivery stop, with an optional photo and credit email. Prepare stores the stop, document
 * and line number, and Initialize loads the line, the reason list and the default email address
 * into editable properties. DataModified compares those properties with the loaded DetailLine.
 * ValidateAndSave re-reads the line, copies the edits onto it and writes it back. SendEmail and
 * SaveAndExit both validate, save and then build the email from the saved line. The thumbnail
 * bitmap belongs to this object and is recycled when replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Graphics;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// Parameters is both the navigation input (stop, document, line) and the value returned on
    /// close, where Result is also filled in.
    /// </summary>
    class AdjustPriceViewModel : BaseViewModel<AdjustPriceViewModel.Parameters, AdjustPriceViewModel.Parameters>
    {
        Stop _stop;
        /// <summary>
        /// Replacing the thumbnail recycles the previous bitmap first, so the view must not keep
        /// drawing an old bitmap after a new photo is set.
        /// </summary>
        public Android.Graphics.Bitmap PhotoThumbnail
        {
            get { return _photoThumbnail; }
            set
            {
                if (_photoThumbnail != value)
                {
                    if (_photoThumbnail != null)
                        _photoThumbnail.Recycle();

                    _photoThumbnail = value;
                    RaisePropertyChanged(() => PhotoThumbnail);
                }
            }
        }


        DeliveryDocumentDetail _detailLine;
        /// <summary>
        /// Changing the line also raises ItemDescription and ItemQtyInfo, because both are built
        /// from it.
        /// </summary>
        public DeliveryDocumentDetail DetailLine
        {
            get { return _detailLine; }
            set
            {
                if (_detailLine != value)
                {
                    _detailLine = value;
                    RaisePropertyChanged(() => DetailLine);
                    RaisePropertyChanged(() => ItemDescription);
                    RaisePropertyChanged(() => ItemQtyInfo);
                }
            }
        }
        /// <summary>
        /// Changing the stop also raises HeaderText and CustomerName, which read from it.
        /// </summary>
        public Stop Stop
        {
            get { return _stop; }
            set
            {
                if (_stop != value)
                {
                    _stop = value;
                    RaisePropertyChanged(() => Stop);
                    RaisePropertyChanged(() => HeaderText);
                    RaisePropertyChanged(() => CustomerName);
                }
            }
        }
        /// <summary>
        /// Joins trimmed company, route and stop number with dashes; empty until Prepare has
        /// supplied a stop.
        /// </summary>
        public string HeaderText
        {
            get
            {
                if (Stop == null)
                    return string.Empty;
                else
                    return $"Delivery {Stop.Company.Trim()}-{Stop.Route.Trim()}-{Stop.StopNumber.ToString()}";
            }
        }
        public string CustomerName
        {
            get
            {
                if (Stop == null)
                    return string.Empty;
                else
                return $"{Stop.Customer.Trim()} {Stop.Name}";
            }
        }
        private string _documentID = string.Empty;
        public string DocumentID
        {
            get { return _documentID; }
            set { SetProperty(ref _documentID, value); }
        }
        private int _lineNumber;
        public int LineNumber
        {
            get { return _lineNumber; }
            set { SetProperty(ref _lineNumber, value); }
        }
        /// <summary>
        /// Two lines: item/unit, then description, all trimmed.
        /// </summary>
        public string ItemDescription
        {
            get
            {
                if (DetailLine == null)
                    return string.Empty;
                else
                    return $"{DetailLine.Item.Trim()}/{DetailLine.Unit.Trim()}{Environment.NewLine}{DetailLine.Description.Trim()}";
            }
        }
        /// <summary>
        /// The price basis reads "LB" for per-pound lines, otherwise the line's unit; price uses
        /// the current culture's currency format.
        /// </summary>
        public string ItemQtyInfo
        {
            get
            {
                if (DetailLine == null)
                    return string.Empty;
                else
                {
                    return $"Invoice {DetailLine.DocumentID.Trim()}, line {DetailLine.LineNumber}" +
                        Environment.NewLine +
                        $"{DetailLine.QtyDelivered} of {DetailLine.QtyShipped} {DetailLine.Unit.Trim()} delivered @ " +
                        $"{DetailLine.Price.ToString("C")}/{(DetailLine.IsPricedPerLB ? "LB" : DetailLine.Unit.Trim())}";
                }
            }
        }

        /// <summary>
        /// Setting the photo path rebuilds the thumbnail. The loaded line keeps its stored path, so
        /// DataModified sees a new photo and the save writes it.
        /// </summary>
        private string _photoFilename = string.Empty;
        /// <summary>
        /// Unlike most setters here, there is no equality check, so assigning the same path still
        /// re-reads the file and rebuilds the thumbnail.
        /// </summary>
        public string PhotoFilename
        {
            get { return _photoFilename; }
            set
            {
                _photoFilename = value;
                RaisePropertyChanged(() => PhotoFilename);
                this.PhotoThumbnail = ThumbnailFromFile(value);
            }
        }
        /// <summary>
        /// Credit preview for a price adjustment: per-pound lines use weight, others quantity.
        /// Example: per LB, weight 12.5 × amount 0.40 = 5.00; per unit, qty 3 × 2.00 = 6.00.
        /// </summary>
        public double ExtendedAdjAmt => (IsPricedPerLB ? AdjustWeight : AdjustQty) * AdjustAmount;
        /// <summary>
        /// Weight is editable only for per-pound lines and only while the type is a price
        /// adjustment, not an out.
        /// </summary>
        public bool AllowWeightEdit => IsPricedPerLB && IsAdjustmentTypePriceAdjust;
        public bool IsAdjustmentTypePriceAdjust => !IsAdjustmentTypeOut;

        /// <summary>
        /// Raises ExtendedAdjAmt and AllowWeightEdit too, since both depend on the pricing basis.
        /// </summary>
        public bool IsPricedPerLB
        {
            get { return _isPricedPerLB; }
            set
            {
                if (_isPricedPerLB != value)
                {
                    _isPricedPerLB = value;
                    RaisePropertyChanged(() => IsPricedPerLB);
                    RaisePropertyChanged(() => ExtendedAdjAmt);
                    RaisePropertyChanged(() => AllowWeightEdit);
                }
            }
        }
        private bool _isPricedPerLB; 
        private bool _enableCameraButton;
        /// <summary>
        /// Set from Settings in the constructor and narrowed in Initialize once camera availability
        /// is known.
        /// </summary>
        public bool EnableCameraButton
        {
            get { return _enableCameraButton; }
            set { SetProperty(ref _enableCameraButton, value); }
        }

        Android.Graphics.Bitmap _photoThumbnail;
        double _adjustAmount;
        /// <summary>
        /// Each of the three adjustment inputs raises ExtendedAdjAmt so the preview stays current.
        /// </summary>
        public double AdjustAmount
        {
            get { return _adjustAmount; }
            set
            {
                if (_adjustAmount != value)
                {
                    _adjustAmount = value;
                    RaisePropertyChanged(() => AdjustAmount);
                    RaisePropertyChanged(() => ExtendedAdjAmt);
                }
            }
        }
        double _adjustQty;
        public double AdjustQty
        {
            get { return _adjustQty; }
            set
            {
                if (_adjustQty != value)
                {
                    _adjustQty = value;
                    RaisePropertyChanged(() => AdjustQty);
                    RaisePropertyChanged(() => ExtendedAdjAmt);
                }
            }
        }
        double _adjustWeight;
        public double AdjustWeight
        {
            get { return _adjustWeight; }
            set
            {
                if (_adjustWeight != value)
                {
                    _adjustWeight = value;
                    RaisePropertyChanged(() => AdjustWeight);
                    RaisePropertyChanged(() => ExtendedAdjAmt);
                }
            }
        }
        string _adjustReason = string.Empty;
        public string AdjustReason
        {
            get { return _adjustReason; }
            set { SetProperty(ref _adjustReason, value); }
        }
        bool _sendAdjustmentEmail;
        public bool SendAdjustmentEmail
        {
            get { return _sendAdjustmentEmail; }
            set { SetProperty(ref _sendAdjustmentEmail, value); }
        }
        bool _isAdjustmentTypeOut;
        /// <summary>
        /// Flipping between out and price adjustment also raises the two properties derived from
        /// it.
        /// </summary>
        public bool IsAdjustmentTypeOut
        {
            get { return _isAdjustmentTypeOut; }
            set
            {
                if (_isAdjustmentTypeOut != value)
                {
                    _isAdjustmentTypeOut = value;
                    RaisePropertyChanged(() => IsAdjustmentTypeOut);
                    RaisePropertyChanged(() => IsAdjustmentTypePriceAdjust);
                    RaisePropertyChanged(() => AllowWeightEdit);
                }
            }
        }
        string _adjustmentEmailTo = string.Empty;
        public string AdjustmentEmailTo
        {
            get { return _adjustmentEmailTo; }
            set { SetProperty(ref _adjustmentEmailTo, value); }
        }

        List<Reason> _reasonList;
        public List<Reason> ReasonList
        {
            get { return _reasonList; }
            set { SetProperty(ref _reasonList, value); }
        }
        int _selectedReasonIndex;
        /// <summary>
        /// ReasonList must be assigned before this index is set, because the setter reads the list
        /// at that position; Initialize keeps that order.
        /// </summary>
        public int SelectedReasonIndex
        {
            get { return _selectedReasonIndex; }
            set
            {
                if (_selectedReasonIndex != value)
                {
                    _selectedReasonIndex = value;
                    RaisePropertyChanged(() => SelectedReasonIndex);
                    // The selected reason code becomes AdjustReason; -1, no reason in the list,
                    // leaves AdjustReason as it is.
                    if (value >= 0)
                        AdjustReason = ReasonList[value].ReasonCode;
                }
            }
        }
        private MvxCommand _capturePhotoCommand;
        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public MvxCommand CapturePhotoCommand
        {
            get
            {
                _capturePhotoCommand = _capturePhotoCommand ?? new MvxCommand(async () => await CapturePhoto());
                return _capturePhotoCommand;
            }
        }
        MvxCommand _sendEmailCommand;
        public MvxCommand SendEmailCommand
        {
            get
            {
                _sendEmailCommand = _sendEmailCommand ?? new MvxCommand(async () => await SendEmail());
                return _sendEmailCommand;
            }
        }
        private bool _isEmailSent;
        public bool IsEmailSent
        {
            get { return _isEmailSent; }
            set { SetProperty(ref _isEmailSent, value); }
        }

        /// <summary>
        /// These private accessors read from DetailLine and fall back to an empty string or zero
        /// when no line is loaded.
        /// </summary>
        private string Item
        {
            get { return (DetailLine != null) ? DetailLine.Item : string.Empty; }
        }
        private string Unit
        {
            get { return (DetailLine != null) ? DetailLine.Unit : string.Empty; }
        }
        private string Description
        {
            get { return (DetailLine != null) ? DetailLine.Description : string.Empty; }
        }
        private double QtyShip
        {
            get { return (DetailLine != null) ? DetailLine.QtyShipped : 0; }
        }
        private double QtyDlv
        {
            get { return (DetailLine == null) ? 0 : DetailLine.QtyDelivered; }
        }
        private double WtShip
        {
            get { return (DetailLine != null) ? DetailLine.WeightShipped : 0; }
        }
        private double WtDlv
        {
            get { return (DetailLine != null) ? DetailLine.WeightShipped : 0; }
        }
        private double Price
        {
            get { return (DetailLine != null) ? DetailLine.Price : 0; }
        }

        #region Edit state and photo status management
        /// <summary>
        /// True when there is no loaded line, or any edited value differs from it. The email
        /// address counts only while an email is requested, and amount, quantity and weight count
        /// only for price adjustments, because ValidateEntries zeroes them for outs. Example:
        /// switching an unchanged line to out with the same reason makes this true through the type
        /// flag alone.
        /// </summary>
        bool DataModified =>
            DetailLine == null ||
                (DetailLine.IsAdjustmentTypeOut != IsAdjustmentTypeOut ||
                DetailLine.AdjustReason != AdjustReason ||
                DetailLine.IsAdjustmentEmailSent != IsEmailSent ||
                DetailLine.PhotoFilename != PhotoFilename ||
                DetailLine.SendAdjustmentEmail != SendAdjustmentEmail ||
                (SendAdjustmentEmail && DetailLine.AdjustmentEmailTo != AdjustmentEmailTo) ||
                (!IsAdjustmentTypeOut &&
                    (DetailLine.AdjustAmount != AdjustAmount ||
                    DetailLine.AdjustQty != AdjustQty ||
                    DetailLine.AdjustWeight != AdjustWeight)));
        #endregion

        #region Constructor and factory routines
        /// <summary>
        /// Camera state starts from the stored setting alone; Initialize later also requires the
        /// device to report a camera.
        /// </summary>
        public AdjustPriceViewModel(IMvxNavigationService navigationService) 
            : base(navigationService)
        {
            EnableCameraButton = Settings.AllowCamera;
        }
        /// <summary>
        /// Returns null for an empty path or a missing file. Otherwise the full image is decoded,
        /// scaled to a fixed 100×100 (aspect ratio not kept, no filtering) and the full-size bitmap
        /// is recycled at once.
        /// </summary>
        private Bitmap ThumbnailFromFile(string fileName)
        {
            Bitmap thumbnail = null;

            if(!string.IsNullOrEmpty(fileName) && new Java.IO.File(fileName).Exists())
            {
                Bitmap fullSize = BitmapFactory.DecodeFile(fileName);
                thumbnail = Bitmap.CreateScaledBitmap(fullSize, 100, 100, false);
                fullSize.Recycle();
            }
            return thumbnail;
        }
        /// <summary>
        /// Needs both the screen flag and the current setting. If the flag is on but the setting
        /// has since been turned off, it does nothing and shows nothing. Returns true only when a
        /// photo file really exists after capture.
        /// </summary>
        private async Task<bool> CapturePhoto()
        {
            bool photoTaken = false;

            if (EnableCameraButton && Settings.AllowCamera)
            {
                // The file name is derived from document and line, so repeat captures for the same
                // line use the same name.
                StoreCameraMediaOptions opts = new StoreCameraMediaOptions
                {
                    Directory = string.Empty,
                    Name = $"CR{DocumentID.Trim()}-{LineNumber}.jpg",
                    SaveToAlbum = true
                };

                try
                {
                    MediaFile result = await CrossMedia.Current.TakePhotoAsync(opts, default(System.Threading.CancellationToken));

                    if (result != null)
                    {
                        if (new Java.IO.File(result.Path).Exists())
                        {
                            // A previous photo at a different path is deleted so only the newest
                            // photo stays with the line; a failed delete is ignored.
                            if (!string.IsNullOrEmpty(PhotoFilename) && result.Path != PhotoFilename)
                            {
                                // delete the stale photo file
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'File.File(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                                Java.IO.File photoFile = new Java.IO.File(PhotoFilename);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'File.File(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                                if (photoFile.Exists())
                                {
                                    try
                                    {
                                        photoFile.Delete();
                                    }
                                    catch { }
                                }
                            }
                            // Setting the path also rebuilds the thumbnail and, because the path
                            // now differs from the stored one, makes DataModified true.
                            PhotoFilename = result.Path;
                            photoTaken = true;
                        }
                    }
                }
                catch (System.Exception ex2)
                {
                    // Any failure from the media plugin is shown to the user, including the full
                    // exception text, and the method returns false.
                    await App.DisplayAlertAsync("Camera Error", "Exception starting camera:" + Environment.NewLine + ex2.ToString(), "OK");
                }
            }
            else if (!EnableCameraButton)
            {
                await App.DisplayAlertAsync(string.Empty, "Camera access disabled." + Environment.NewLine + "Go to setup screen to enable camera access.", "OK");
            }
            return photoTaken;
        }

        /// <summary>
        /// Builds the email from a saved detail line and its stop, not from the screen's unsaved
        /// fields, so callers save before calling. Returns null when the device cannot send email.
        /// </summary>
        public static async Task<IEmailMessage> BuildEmail(DeliveryDocumentDetail dtlLine, Stop Stop)
        {
            EmailMessageBuilder email = null;
            Reason rsn = await DeliveryPlusDB.GetReason(dtlLine.AdjustReason);
            string bodyText;

            // A price adjustment reports the amount and quantity; an out reports the undelivered
            // quantity, shipped minus delivered.
            if (!dtlLine.IsAdjustmentTypeOut)
            {
                bodyText = $"Price Adjustment of {dtlLine.AdjustAmount.ToString("C")} for {dtlLine.AdjustQty} {dtlLine.Unit} requested.";
            }
            else
            {
                bodyText = $"Out Confirmation of {dtlLine.QtyShipped - dtlLine.QtyDelivered} {dtlLine.Unit}.";
            }

            // Estimated credit for an out is price × the undelivered weight or quantity; for a
            // price adjustment it is amount × adjust weight or quantity. Example: out, 10 shipped,
            // 7 delivered, price 2.50, per unit gives 3 × 2.50 = 7.50. The figure is not
            // currency-formatted.
            bodyText += Environment.NewLine + Environment.NewLine +
                $"    Route: {Stop.Route.Trim()}, stop: {Stop.StopNumber}, invoice: {dtlLine.DocumentID}, line: {dtlLine.LineNumber}." + Environment.NewLine +
                $"Customer: {Stop.Customer.Trim()} - {Stop.Name.Trim()}." + Environment.NewLine +
                $"    Item: {dtlLine.Item.Trim()} - {dtlLine.Description.Trim()}." + Environment.NewLine +
                $"  Reason: {dtlLine.AdjustReason} - {(rsn != null ? rsn.Description : string.Empty)}." + Environment.NewLine + Environment.NewLine +
                $"Estimated Credit: {(dtlLine.IsAdjustmentTypeOut ? dtlLine.Price * (dtlLine.IsPricedPerLB ? dtlLine.WeightShipped - dtlLine.WeightDelivered : dtlLine.QtyShipped - dtlLine.QtyDelivered) : dtlLine.AdjustAmount * (dtlLine.IsPricedPerLB ? dtlLine.AdjustWeight : dtlLine.AdjustQty))}." + Environment.NewLine + Environment.NewLine +
                "Credit will be created when route is uploaded." + Environment.NewLine +
                Environment.NewLine;

            // The photo note and attachment are added only when the stored path points to an
            // existing file.
            Java.IO.File photoFile = null;
            if (!string.IsNullOrEmpty(dtlLine.PhotoFilename))
            {
                photoFile = new Java.IO.File(dtlLine.PhotoFilename);
                if (photoFile.Exists())
                {
                    bodyText += $"See attached photo file : {dtlLine.PhotoFilename}.";
                }
            }
            // Uses the stop name in the subject when there is one, otherwise a generic subject.
            string subjectText = (Stop == null || string.IsNullOrEmpty(Stop.Name)) ? "Delivery Plus Price Adjustment" : $"POD - {Stop.Name}";
            if (CrossMessaging.Current.EmailMessenger.CanSendEmail)
            {
                email = new EmailMessageBuilder()
                    .To(dtlLine.AdjustmentEmailTo)
                    .Subject(subjectText)
                    .Body(bodyText);

                if (photoFile != null && photoFile.Exists())
                {
                    email = email.Body(bodyText)
                        .WithAttachment(dtlLine.PhotoFilename, "jpeg");
                }
            }
            return email?.Build();
        }
        /// <summary>
        /// Turns on SendAdjustmentEmail first so that ValidateEntries insists on an address.
        /// Returns true only after the email was handed to the messenger.
        /// </summary>
        private async Task<bool> SendEmail()
        {
            bool emailSent = false;
            SendAdjustmentEmail = true;

            if (await ValidateEntries())
            {
                // With no photo on file, the user may take one before sending; declining still
                // sends the email without an attachment.
                Java.IO.File photoFile = string.IsNullOrEmpty(PhotoFilename) ? null : new Java.IO.File(PhotoFilename);
                if (photoFile == null || !photoFile.Exists())
                {
                    DialogButton? dlgResult = await App.DisplayAlertAsync("Missing Photo", "Would you like to attach a photo to the outgoing email?", "Yes", "No");
                    if(dlgResult == DialogButton.OKButton)
                    {
                        await CapturePhoto();
                    }
                }
                if (!string.IsNullOrEmpty(AdjustmentEmailTo) && !string.IsNullOrEmpty(AdjustReason))
                {
                    // Outs need no amounts; a price adjustment needs a non-zero quantity and
                    // amount here, on top of the checks ValidateEntries already made.
                    if (IsAdjustmentTypeOut || (AdjustQty != 0 && AdjustAmount != 0))
                    {
                        //save the data locally first
                        await ValidateAndSave();
                        // The first save puts the current edits on the line and replaces
                        // DetailLine with it, which BuildEmail then reads.
                        if (CrossMessaging.Current.EmailMessenger.CanSendEmail)
                        {
                            try
                            {
                                var emailContents = await BuildEmail(DetailLine, Stop);
                                if (emailContents != null)
                                {
                                    // After a successful send, the second save is forced through
                                    // with EmailSending so the sent flag is stored even when
                                    // nothing else changed.
                                    CrossMessaging.Current.EmailMessenger.SendEmail(emailContents);
                                    emailSent = true;
                                    IsEmailSent = true;
                                    await ValidateAndSave(true);
                                }
                            }

                            catch { }
                        }
                    }
                }
            }
            return emailSent;
        }
        /// <summary>
        /// Runs before Initialize, which needs Stop, DocumentID and LineNumber to find the line.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            Stop = parameter.Stop;
            DocumentID = parameter.DocumentID;
            LineNumber = parameter.LineNumber;
        }
        #endregion
        /// <summary>
        /// Errors while loading are swallowed. A failed lookup leaves DetailLine null, so the edit
        /// fields keep their defaults and the reason list ends up empty.
        /// </summary>
        public override async Task Initialize()
        {
            List<Reason> reasonList = null;

            try
            {
                await CrossMedia.Current.Initialize();
                // The camera is enabled only when both the setting allows it and the device
                // reports one.
                EnableCameraButton = Settings.AllowCamera && CrossMedia.Current.IsCameraAvailable;
                reasonList = (await DeliveryPlusDB.GetAllReasons()).ToList();
                //get delivery data
                DetailLine = await DeliveryPlusDB.GetDeliveryDocumentDetail(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, DocumentID, LineNumber);
            }
            catch { }

            if (DetailLine != null)
            {
                // Each field is copied from the stored line so that DataModified starts out false.
                Control emailControl = await DeliveryPlusDB.GetControl("DefaultAdjustmentEmail");
                AdjustAmount = DetailLine.AdjustAmount;
                AdjustQty = DetailLine.AdjustQty;
                AdjustWeight = DetailLine.AdjustWeight;
                IsPricedPerLB = DetailLine.IsPricedPerLB;
                AdjustReason = (string.IsNullOrEmpty(DetailLine.AdjustReason) ? string.Empty : DetailLine.AdjustReason);
                SendAdjustmentEmail = DetailLine.SendAdjustmentEmail;
                IsAdjustmentTypeOut = DetailLine.IsAdjustmentTypeOut;
                // Email address order: the line's own address; else the DefaultAdjustmentEmail
                // control value when the setting is empty and the control exists; else the
                // setting. Example: line empty, setting empty, control present gives the control
                // value.
                AdjustmentEmailTo = 
                    (!string.IsNullOrEmpty(DetailLine.AdjustmentEmailTo)) ? DetailLine.AdjustmentEmailTo :
                    (string.IsNullOrEmpty(Settings.AdjustmentEmail) && emailControl != null) ? emailControl.sValue :
                    Settings.AdjustmentEmail;
                // Assigning the stored path also builds the thumbnail for a previously taken
                // photo.
                PhotoFilename = DetailLine.PhotoFilename;
                IsEmailSent = DetailLine.IsAdjustmentEmailSent;
            }
            if (reasonList == null)
                reasonList = new List<Reason>();
            ReasonList = reasonList;
            // FindIndex gives -1 for an unknown or empty reason, which leaves AdjustReason
            // unchanged.
            SelectedReasonIndex = ReasonList.FindIndex(e => (e.ReasonCode == (AdjustReason)));
        }

        /// <summary>
        /// A new command is created on every read, unlike the cached photo and email commands.
        /// </summary>
        public ICommand SaveAndExitCommand
        {
            get
            {
                return new MvxCommand(() => SaveAndExit());
            }
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure is shown. Email address comes
        /// first, then reason, then (for price adjustments) amount, quantity and, for per-pound
        /// lines, weight.
        /// </summary>
        private async Task<bool> ValidateEntries()
        {
            bool valid = false;

            if (SendAdjustmentEmail && string.IsNullOrEmpty(AdjustmentEmailTo))
            {
                await App.DisplayAlertAsync("Validation Error", "Email address is required", "OK");
            }
            else if (string.IsNullOrEmpty(AdjustReason))
            {
                await App.DisplayAlertAsync("Validation Error", "Adjustment reason required", "OK");
            }
            else if (!IsAdjustmentTypeOut)
            {
                if (AdjustAmount == 0)
                {
                    await App.DisplayAlertAsync("Validation Error", "Adjustment amount required", "OK");
                }
                else if (AdjustQty == 0)
                {
                    await App.DisplayAlertAsync("Validation Error", "Adjustment quantity required", "OK");
                }
                else if (IsPricedPerLB && AdjustWeight == 0)
                {
                    await App.DisplayAlertAsync("Validation Error", "Adjustment weight required", "OK");
                }
                else
                {
                    valid = true;
                }
            }
            else
            {
                // For an out the adjustment figures are cleared as a side effect, so they are
                // stored as zero.
                valid = true;
                AdjustAmount = 0;
                AdjustQty = 0;
                AdjustWeight = 0;
            }
            return valid;
        }

        /// <summary>
        /// Saves only when validation passes and something changed, unless EmailSending forces it.
        /// An unchanged line therefore returns false, which SaveAndExit treats separately.
        /// </summary>
        private async Task<bool> ValidateAndSave(bool EmailSending = false)
        {
            bool saved = false;
            DeliveryDocumentDetail lineDetail = null;

            if (await ValidateEntries() && (DataModified || EmailSending))
            {
                //update the detail line object, validate the edits and save
                try
                {
                    // The line is re-read from the database and the edits copied onto that copy,
                    // instead of writing DetailLine directly.
                    lineDetail = await DeliveryPlusDB.GetDeliveryDocumentDetail(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, DocumentID, LineNumber);
                }
                catch { }
                if (lineDetail != null)
                {
                    lineDetail.AdjustAmount = AdjustAmount;
                    lineDetail.AdjustWeight = AdjustWeight;
                    lineDetail.AdjustQty = AdjustQty;
                    lineDetail.AdjustReason = AdjustReason;
                    lineDetail.IsAdjustmentTypeOut = IsAdjustmentTypeOut;
                    lineDetail.SendAdjustmentEmail = SendAdjustmentEmail;
                    lineDetail.AdjustmentEmailTo = AdjustmentEmailTo;
                    lineDetail.PhotoFilename = PhotoFilename;
                    // Records the email as sent when it already was or when this save follows a
                    // send.
                    lineDetail.IsAdjustmentEmailSent = IsEmailSent || EmailSending;
                    // Replacing DetailLine with the saved copy makes DataModified false again
                    // until the next edit.
                    DetailLine = lineDetail;
                    try
                    {
                        // A non-zero result from the save counts as success.
                        if(await DeliveryPlusDB.SaveItemAsync(lineDetail) != 0)
                        {
                            saved = true;
                        }
                    }
                    catch(Exception ex)
                    {
                        await App.DisplayAlertAsync("Save Failed", "Exception : " + ex.Message, "OK");
                    }
                }
                else
                {
                    await App.DisplayAlertAsync("Save Failed", "Detail line not found. Data not saved", "OK");
                }
            }
            return saved;
        }
        /// <summary>
        /// A validation failure keeps the screen open. Otherwise the screen always closes,
        /// returning Updated when the line stands saved (also when Send Email already saved it)
        /// or SaveError to the caller.
        /// </summary>
        private async void SaveAndExit()
        {
            bool sendEmail = false;
            if (await ValidateEntries())
            {
                Parameters retParam = new Parameters
                {
                    DocumentID = DocumentID,
                    LineNumber = LineNumber,
                    Stop = Stop
                };

                // Offers to send only when an email was requested and has not gone out yet.
                if (SendAdjustmentEmail && !IsEmailSent)
                {
                    DialogButton? response = await App.DisplayAlertAsync("Confirm Email", "Would you like to send the credit email now?", "Yes", "No");
                    if (response == DialogButton.OKButton)
                    {
                        sendEmail = true;
                    }
                }
                // On the email path, Result is Updated only if the send succeeds. Otherwise it is
                // Updated when the save succeeds or when nothing changed. Example: an untouched
                // line fails ValidateAndSave, but !DataModified is true, so it returns Updated.
                retParam.Result = (sendEmail ? await SendEmail() : await ValidateAndSave() || !DataModified) ? AdjustPriceReturnType.Updated : AdjustPriceReturnType.SaveError;
                SetReturnValue(retParam);
                await CallClose();
            }
        }
        /// <summary>
        /// Unknown is the default, so a Parameters object that never went through SaveAndExit
        /// carries Unknown.
        /// </summary>
        public enum AdjustPriceReturnType
        {
            Unknown,
            Updated,
            SaveError
        }
        public class Parameters : BaseViewParameters
        {
            public Stop Stop { get; set; }
            public string DocumentID { get; set; }
            public int LineNumber { get; set; }
            public AdjustPriceReturnType Result { get; set; }
        }
    }
}
