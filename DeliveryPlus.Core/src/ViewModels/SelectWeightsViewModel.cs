/*
 * Drives a screen where the user marks which weighed pieces of one delivery document line were
 * delivered, or types a total weight when marking pieces does not apply. Prepare copies the stop,
 * document ID and line number from the navigation parameters. Initialize then loads the detail
 * line and its weight rows from DeliveryPlusDB, wraps each row in a WeightListItem, and chooses
 * between select-all and manual weight entry. Each tick raises PropertyChanged on its item, and
 * that reruns CalculateTotals. SaveAndExit checks the ticked count, writes the rows and the
 * delivered weight, then closes with a result.
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using MvvmCross.Navigation;
using MvvmCross.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeliveryPlus.Core.ViewModels
{
    /// <summary>
    /// The view model takes and returns the same Parameters type, so the caller gets back the stop,
    /// document and line it passed in, together with a Result.
    /// </summary>
    class SelectWeightsViewModel : BaseViewModel<SelectWeightsViewModel.Parameters, SelectWeightsViewModel.Parameters>
    {
        #region Public Properties
        List<WeightListItem> _weights;
        public List<WeightListItem> Weights
        {
            get => _weights;
            set => SetProperty(ref _weights, value);
        }

        DeliveryDocumentDetail _detailLine;
        public DeliveryDocumentDetail DetailLine
        {
            get => _detailLine;
            // The setter is private, so only Initialize assigns the line. The extra notifications
            // refresh the text and quantity properties that are built from it.
            private set
            {
                if (_detailLine != value)
                {
                    _detailLine = value;

                    RaisePropertyChanged(() => DetailLine);
                    RaisePropertyChanged(() => ItemDescription);
                    RaisePropertyChanged(() => ItemQtyInfo);
                    RaisePropertyChanged(() => QtyDelivered);
                }
            }
        }

        Stop _stop;
        private string _documentID = String.Empty;
        public Stop Stop
        {
            get => _stop;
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

        public string HeaderText
        {
            get
            {
                if (Stop != null)
                {
                    // For example, company "01 ", route "R5 " and stop 12 give "Delivery
                    // 01-R5-12".
                    return $"Delivery {Stop.Company.Trim()}-{Stop.Route.Trim()}-{Stop.StopNumber.ToString()}";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string CustomerName
        {
            get
            {
                if (Stop != null)
                {
                    return $"{Stop.Customer.Trim()} {Stop.Name}";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string DocumentID
        {
            get => _documentID;
            set => SetProperty(ref _documentID, value);
        }

        int _lineNumber;
        public int LineNumber
        {
            get => _lineNumber;
            set => SetProperty(ref _lineNumber, value);
        }

        public string ItemDescription
        {
            get
            {
                if (DetailLine != null)
                {
                    // This gives the trimmed item and unit, such as "ABC/CS", with the trimmed
                    // description on a second line.
                    return $"{DetailLine.Item.Trim()}/{DetailLine.Unit.Trim()}{Environment.NewLine}{DetailLine.Description.Trim()}";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string ItemQtyInfo
        {
            get
            {
                if (DetailLine != null)
                {
                    // The price is formatted with the current culture's currency format. Its unit
                    // reads "LB" when the line is priced per pound and the line's own unit
                    // otherwise, so a result looks like "4 of 6 CS delivered @ $2.50/LB".
                    return
                    $"Invoice {DetailLine.DocumentID.Trim()}, line {DetailLine.LineNumber}" +
                    Environment.NewLine +
                    $"{DetailLine.QtyDelivered} of {DetailLine.QtyShipped} {DetailLine.Unit.Trim()} delivered @ {DetailLine.Price.ToString("C")}/{(DetailLine.IsPricedPerLB ? "LB" : DetailLine.Unit.Trim())}";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public int QtyDelivered
        {
            get
            {
                if (DetailLine != null)
                {
                    return DetailLine.QtyDelivered;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int QtyShipped
        {
            get
            {
                if (DetailLine != null)
                {
                    // The shipped quantity is rounded up, so 2.3 becomes 3 and 0.4 becomes 1. Only
                    // an exact zero stays 0, and Initialize uses that to decide whether weight
                    // entry is allowed.
                    return (int)(Math.Ceiling(DetailLine.QtyShipped));
                }
                else
                {
                    return 0;
                }
            }
        }

        int _qtySelected = 0;
        public int QtySelected
        {
            get => _qtySelected;
            private set
            {
                if (_qtySelected != value)
                {
                    _qtySelected = value;
                    RaisePropertyChanged(() => QtySelected);
                    // The background colour depends on the selected count, so it is re-raised
                    // here.
                    RaisePropertyChanged(() => QtyBackgroundColor);
                }
            }
        }

        double _ttlWtSelected = 0;
        public double TtlWtSelected { get => _ttlWtSelected; private set => SetProperty(ref _ttlWtSelected, value); }

        public ICommand SaveAndExitCommand => new MvvmCross.Commands.MvxCommand(() => SaveAndExit());

        bool _enableWeightEntry = false;
        public bool EnableWeightEntry { get => _enableWeightEntry; set => SetProperty(ref _enableWeightEntry, value); }

        bool _enableSelectAll = false;
        public bool EnableSelectAll { get => _enableSelectAll; set => SetProperty(ref _enableSelectAll, value); }

        bool _allSelected = false;
        /// <summary>
        /// Setting this property ticks or unticks every row. Each row whose state changes raises
        /// its own event and reruns CalculateTotals.
        /// </summary>
        public bool AllSelected
        {
            get => _allSelected;
            set
            {
                if (_allSelected != value)
                {
                    _allSelected = value;
                    RaisePropertyChanged(() => AllSelected);
                    SelectAllWeights(value);
                }
            }

        }

        public MvxColor QtyBackgroundColor
        {
            get
            {
                // Red appears only when ticking is the only way to record the delivery and the
                // ticked count differs from the delivered quantity. For example, 3 delivered with
                // 2 ticked shows red.
                if (!EnableWeightEntry && QtyDelivered != QtySelected)
                {
                    return MvxColors.Red;
                }
                else
                {
                    return MvxColors.Green;
                }
            }
        }
        /// <summary>
        /// This class wraps a Weight so a checkbox binding can be notified of changes. IsDelivered
        /// writes straight through to the wrapped Weight, which is the object SaveAndExit saves.
        /// </summary>
        public class WeightListItem : System.ComponentModel.INotifyPropertyChanged
        {
            Weight _weight;
            public Weight Weight
            {
                get => _weight;
                set
                {
                    if (_weight != value)
                    {
                        _weight = value;

                        OnPropertyChanged("Weight");
                        OnPropertyChanged("IsDelivered");
                    }
                }
            }

            public bool IsDelivered
            {
                // With no Weight set, the row reads as not delivered and ignores writes.
                get => _weight == null ? false : _weight.IsDelivered;
                set
                {
                    if (_weight != null && _weight.IsDelivered != value)
                    {
                        _weight.IsDelivered = value;

                        OnPropertyChanged("IsDelivered");
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            void OnPropertyChanged(string v)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
            }
        }

        #endregion

        public enum SelectWeightsReturnType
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

            public SelectWeightsReturnType Result { get; set; }
        }

        public SelectWeightsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// Rows already in the requested state raise no event, so totals are recalculated only once
        /// for each row that changes.
        /// </summary>
        void SelectAllWeights(bool value)
        {
            foreach (WeightListItem item in Weights)
            {
                item.IsDelivered = value;
            }
        }

        /// <summary>
        /// Initialize depends on these values, Stop above all, being set here before it runs.
        /// </summary>
        public override void Prepare(Parameters parameter)
        {
            Stop = parameter.Stop;
            DocumentID = parameter.DocumentID;
            LineNumber = parameter.LineNumber;
        }

        public override async Task Initialize()
        {
            try
            {
                // The line is looked up by company, ship date, route, stop number, document ID and
                // line number.
                DetailLine = await DeliveryPlusDB.GetDeliveryDocumentDetail(Stop.Company, Stop.ShipDate, Stop.Route, Stop.StopNumber, DocumentID, LineNumber);

                if (DetailLine != null)
                {
                    List<WeightListItem> weights = new List<WeightListItem>();
                    var wts = await DeliveryPlusDB.GetWeightsForDocumentDetails(DetailLine);
                    foreach (var w in wts)
                    {
                        WeightListItem item = new WeightListItem() { Weight = w };
                        // The handler is attached after Weight is assigned, so building the item
                        // does not trigger CalculateTotals.
                        item.PropertyChanged += WtListItem_PropertyChanged;
                        weights.Add(item);
                    }
                    Weights = weights;

                    // The value is true when no row is undelivered, which includes an empty list.
                    // The field is written directly so that the setter does not rewrite every row.
                    _allSelected = Weights.Find(x => x.IsDelivered == false) == null;
                    await RaisePropertyChanged(() => AllSelected);
                }
                else
                {
                    await App.DisplayAlertAsync("Load Error", "Unable to load line details", "OK)");
                }
            }
            catch
            {
                // some error trying to load devlivery information 
            }

            // With two or more pieces the user must tick them, and the total weight follows the
            // ticked rows.
            if (Weights != null && Weights.Count > 1)
            {
                EnableSelectAll = true;
                EnableWeightEntry = false;
            }
            else
            {
                // Select-all is offered only when there is exactly one piece.
                EnableSelectAll = Weights != null && Weights.Count > 0;

                // Weight entry is on when there are no rows, including when loading failed and
                // Weights is null, or when the shipped quantity rounds above zero. One piece with
                // a shipped quantity of 0 therefore leaves only the tick box.
                EnableWeightEntry = Weights == null || Weights.Count == 0 || QtyShipped > 0;

                if (EnableWeightEntry)
                {
                    // This seeds the editable total with the delivered weight already stored on
                    // the line.
                    TtlWtSelected = DetailLine == null ? 0 : DetailLine.WeightDelivered;
                }
            }

            // This sets QtySelected from the loaded rows. It leaves the seeded total alone when
            // weight entry is on.
            CalculateTotals();
        }

        /// <summary>
        /// The method counts the ticked rows and sums their WeightShip. For rows of 10.5, 12 and 9
        /// with the first two ticked, QtySelected is 2 and the total is 22.5.
        /// </summary>
        void CalculateTotals()
        {
            int qty = 0;
            double ttlWt = 0;

            if (Weights != null)
            {
                foreach (var item in Weights.Where(x => x.IsDelivered))
                {
                    qty++;
                    ttlWt += item.Weight.WeightShip;
                }
            }

            QtySelected = qty;
            if (!EnableWeightEntry)
            {
                // user can't enter the weight/total weight, so keep it up to date based on checboxes
                TtlWtSelected = ttlWt;
            }
        }

        /// <summary>
        /// Any property change on a row, whether Weight or IsDelivered, triggers a full recount.
        /// </summary>
        private void WtListItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CalculateTotals();
        }

        /// <summary>
        /// This method runs as the command's async void target. Exceptions thrown during the save
        /// are caught below, and the result becomes SaveError.
        /// </summary>
        async void SaveAndExit()
        {
            bool saved = false;

            // The save is refused unless the ticked count equals the line's delivered quantity;
            // nothing is written and the screen stays open. A line without weight pieces has
            // nothing to tick and saves the typed weight.
            if (Weights?.Count != 0 && QtySelected != QtyDelivered)
            {
                await App.DisplayAlertAsync("Error", $"Excpected {QtyDelivered} weights, but {QtySelected} selected.", "OK");
            }
            else
            {
                try
                {
                    // Every row is saved, ticked or not, so rows the user unticked are stored as
                    // undelivered.
                    foreach (var weight in Weights)
                    {
                        await DeliveryPlusDB.SaveItemAsync(weight.Weight);
                    }

                    // The detail line is written only when the total differs exactly from its
                    // stored WeightDelivered.
                    if (DetailLine != null && DetailLine.WeightDelivered != TtlWtSelected)
                    {
                        DetailLine.WeightDelivered = TtlWtSelected;
                        await DeliveryPlusDB.SaveItemAsync(DetailLine);
                    }

                    saved = true;
                }
                catch
                {
                }

                // The screen closes whether or not the save succeeded. The caller tells the two
                // cases apart by Result.
                SetReturnValue(new Parameters() { DocumentID = DocumentID, LineNumber = LineNumber, Stop = Stop, Result = saved ? SelectWeightsReturnType.Updated : SelectWeightsReturnType.SaveError });

                await CallClose();
            }
        }
    }
}
