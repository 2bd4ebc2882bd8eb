/*
 * Shows statistics for the app's local database and offers two maintenance actions: emailing the
 * database files and wiping all data. Prepare reads a control setting that decides whether email
 * is allowed, then runs BuildStats. BuildStats fills the file name, location, size and per-table
 * counts that BackupDB and GatherDiagnosticData later read. Clearing is guarded by a tap counter
 * that ClearMessage reports back to the user, followed by a confirmation dialog. IsWorking and
 * WorkingMessage bracket each long-running step so the view can show progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using System.IO;
using MvvmCross;
using DeliveryPlus.Core.Services;
using System.Windows.Input;
using MvvmCross.Commands;
using Plugin.Messaging;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Converters;
using DeliveryPlus.Core.Helpers;

namespace DeliveryPlus.Core.ViewModels
{
    public class DBStatisticsViewModel : BaseViewModel<BaseViewParameters, object>
    {
        public override string ViewName
        {
            get
            {
                return "Database Statistics";
            }
        }

        /// <summary>
        /// Number of taps on the clear action before the confirmation dialog appears.
        /// </summary>
        private readonly int MaxClickCnt = 6;


        /// <summary>
        /// Opts this view into diagnostics, which makes GatherDiagnosticData below contribute the
        /// database lines.
        /// </summary>
        public override bool ViewSupportsDiagnostics { get { return true; } }

        private bool _enableEmailToSupport;
        /// <summary>
        /// Set only in Prepare; when false, BackupDB collects the file list but sends nothing.
        /// </summary>
        public bool EnableEmailToSupport
        {
            get
            {
                return _enableEmailToSupport;
            }
            private set
            {
                SetProperty(ref _enableEmailToSupport, value);
            }
        }

        private bool _isWorking;

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
            set
            {
                if (_isWorking != value)
                {
                    _isWorking = value;
                    RaisePropertyChanged(() => IsWorking);
                }
            }
        }

        private string _workingMessage;
        public string WorkingMessage
        {
            get => _workingMessage;
            set => SetProperty(ref _workingMessage, value);
        }

        private List<DatabaseTables> _tablesList;
        /// <summary>
        /// Setting the list also recomputes RecordCount as the sum of the table counts, e.g. tables
        /// with 10, 0 and 5 records give 15. The value must not be null, because the loop reads the
        /// stored list.
        /// </summary>
        public List<DatabaseTables> TablesList
        {
            get => _tablesList;
            set
            {
                int totRecords = 0;
                SetProperty(ref _tablesList, value);
                foreach (var table in _tablesList)
                    totRecords += table.RecordCount;
                RecordCount = totRecords;
            }
        }

        private long _dbFileSize;
        /// <summary>
        /// Holds the main database file plus every sibling file whose name starts with the database
        /// file name (see BuildStats).
        /// </summary>
        public long DBFileSize
        {
            get => _dbFileSize; 
            set => SetProperty(ref _dbFileSize, value);
        }

        private int _clickCount;

        /// <summary>
        /// ClearMessage is derived from this count, so its change is raised here as well.
        /// </summary>
        public int ClickCount
        {
            get
            {
                return _clickCount;
            }
            set
            {
                SetProperty(ref _clickCount, value);
                RaisePropertyChanged(() => ClearMessage);
            }
        }
        /// <summary>
        /// Counts down the remaining taps: after 2 taps it reads "Tap here 4 more times"; after 5
        /// taps it reads "1 more time". Math.Max keeps the number from dropping below 1.
        /// </summary>
        public string ClearMessage
        {
            get
            {
                string msg = string.Empty;
                if (ClickCount > 0)
                {
                    msg = $"Tap here {Math.Max(1, MaxClickCnt - ClickCount).ToString()} more time{((MaxClickCnt - ClickCount) > 1 ? "s" : "")} to clear ALL data.";
                }
                else
                {
                    msg = "Tap here to clear ALL data";
                }
                return msg;
            }
        }

        private string _dbFileName;

        public string DBFileName
        {
            get => _dbFileName;
            private set => SetProperty(ref _dbFileName, value);
        }
        private string _dbFileLocation;

        public string DBFileLocation
        {
            get => _dbFileLocation;
            private set => SetProperty(ref _dbFileLocation, value);
        }

        private MvxCommand _backupDBCommand;

        public MvxCommand BackupDBCommand
        {
            get
            {
                // Created lazily and cached; the bool returned by BackupDB is discarded by the
                // command.
                _backupDBCommand = _backupDBCommand ?? new MvxCommand(() => BackupDB());
                return _backupDBCommand;
            }
        }

        private MvxCommand _clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                _clearCommand = _clearCommand ?? new MvxCommand(async () => await ClearDBData());
                return _clearCommand;
            }
        }

        private MvxCommand _refreshDBStatisticsCommand;
        public ICommand RefreshDBStatisticsCommand
        {
            get
            {
                _refreshDBStatisticsCommand = _refreshDBStatisticsCommand ?? new MvxCommand(async () => await BuildStats());
                return _refreshDBStatisticsCommand;
            }
        }

        private int _recordCount;
        public int RecordCount
        {
            get { return _recordCount; }
            set { SetProperty(ref _recordCount, value); }
        }



        /// <summary>
        /// Backing fields are set directly, so no notifications fire before binding. The view
        /// starts in the working state with "Loading ..." until BuildStats finishes.
        /// </summary>
        public DBStatisticsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            this._isWorking = true;
            this._workingMessage = "Loading ...";
            _dbFileLocation = string.Empty;
            _dbFileName = string.Empty;
            _recordCount = 0;
            _dbFileSize = 0;
            _clickCount = 0;
        }

        /// <summary>
        /// async void: the base cannot await this, so statistics may arrive after the view has
        /// appeared. Email is enabled only if the control row exists, its flag is true and the
        /// device can send email.
        /// </summary>
        public async override void Prepare(BaseViewParameters parameter)
        {
            Control ctlEmailSupport = await DeliveryPlusDB.GetControl("EnableEmailToSupport");
            EnableEmailToSupport = ((ctlEmailSupport != null) && (ctlEmailSupport.bValue) && (CrossMessaging.Current.EmailMessenger.CanSendEmail));
            await BuildStats();
        }


        /// <summary>
        /// Attaches every file in the database directory whose name starts with the database file
        /// name, so sibling files go along with the main one. It depends on DBFileLocation and
        /// DBFileName having been filled by BuildStats. If the file service cannot be resolved,
        /// nothing happens.
        /// </summary>
        private bool BackupDB()
        {
            bool backupSuccess = false;

            if (!string.IsNullOrEmpty(DeliveryPlusDB.DatabaseFilename))
            {
                IFileService fileService = null;
                try
                {
                    fileService = Mvx.IoCProvider.Resolve<IFileService>();
                }
                catch (Exception)
                {
                }
                if (fileService != null)
                {
                    List<string> filenames = new List<string>();

                    // A prefix match, so for a database named x.db both x.db and x.db-journal are
                    // included.
                    foreach (FilenameInfo fi in fileService.GetAllFilesInDirectory(this.DBFileLocation))
                    {
                        if (fi.Filename.StartsWith(this.DBFileName))
                        {
                            filenames.Add(fi.FullPathname);
                        }
                    }

                    if (EnableEmailToSupport)
                    {
                        // The body carries the unit ID from Settings so the receiver can tell
                        // which device sent the files.
                        EmailMessageBuilder builder = new EmailMessageBuilder()
                            .To("support@vendor.example")
                            .Subject("Delivery Plus Database")
                            .Body("Database Files sent from unit ID : " + Settings.UnitID.ToString() + Environment.NewLine)
                            ;
                        foreach (string attachment in filenames)
                        {

                            builder.WithAttachment(attachment, "application/octet-stream");
                        }
                        // A send failure is only written to the console; the user sees no error.
                        try
                        {
                            CrossMessaging.Current.EmailMessenger.SendEmail(builder.Build());
                        }
                        catch (Exception err)
                        {
                            Console.WriteLine($"Exception {err.ToString()}");
                        }
                    }
                }
            }
            return backupSuccess;
        }

        /// <summary>
        /// Each call counts one tap. Only the sixth tap shows the warning, and the counter goes
        /// back to zero whether the user confirms or declines.
        /// </summary>
        private async Task<bool> ClearDBData()
        {
            ClickCount++;
            if (ClickCount >= MaxClickCnt)
            {
                DialogButton? dlgRslt = await App.DisplayAlertAsync("WARNING", $"THIS ACTION WILL RESULT IN ALL DATA BEING LOST." + $"{Environment.NewLine}{Environment.NewLine}" +
                    $"DATA WILL NOT BE RECOVERABLE." + $"{Environment.NewLine}{Environment.NewLine}" +
                    "ARE YOU SURE YOU WANT TO CLEAR ALL DATA?", "Yes", "No");
                if (dlgRslt == DialogButton.OKButton)
                {
                    WorkingMessage = "Clearing Data ...";
                    IsWorking = true;
                    // The clear is logged to the comm log after it runs. The count shown to the
                    // user adds that log write, e.g. 120 cleared plus 1 log row reports 121.
                    int recordsUpdated = await DeliveryPlusDB.ClearAllTables();
                    int recordCnt = recordsUpdated;
                    recordsUpdated = await DeliveryPlusDB.AddToCommLogAsync(Guid.Empty, "DBStatisticsViewModel.ClearDBData", $"Cleared {recordCnt.ToString()} records");

                    recordCnt += recordsUpdated;

                    IsWorking = false;
                    // BuildStats turns IsWorking back on while it reloads, so the counts shown
                    // reflect the emptied tables.
                    await BuildStats();
                    await App.DisplayAlertAsync("Clear Complete", $"Database Cleared, updated {recordCnt.ToString()} records." , "OK");
                }
                ClickCount = 0;
            }
            return true;
        }
        
        /// <summary>
        /// Adds database lines to the base diagnostics. The empty catch keeps any lines already
        /// added, for example when TablesList is still null because BuildStats has not finished.
        /// </summary>
        protected async override Task<string[]> GatherDiagnosticData()
        {
            List<string> strings = new List<string>(await base.GatherDiagnosticData());
            try
            {
            strings.Add("Database Values");
            strings.Add($"Filename: {this.DBFileName}");
            strings.Add($"Location: {this.DBFileLocation}");
            // The size is shown both as raw bytes and through FileSizeConverter using the US
            // culture format.
            strings.Add($"Size: {this.DBFileSize.ToString()} bytes ({new FileSizeConverter().Convert(this.DBFileSize, typeof(string), null, App.USCultureFormat)})");

            strings.Add($"Total Records: {this.RecordCount}");

            strings.Add(string.Empty);
            strings.Add($"File Details");
            foreach (DatabaseTables table in this.TablesList)
            {
                strings.Add($"{table.TableName} {table.RecordCountStr}");
            }
            } catch
            {

            }
            return strings.ToArray();
        }

        /// <summary>
        /// Reloads the table list with record counts, then measures the database file. If
        /// constructing FileInfo throws, the previous name, location and size are kept. Sibling
        /// files that share the name prefix are added to the size, e.g. a 1000-byte main file and a
        /// 200-byte sibling give 1200.
        /// </summary>
        private async Task<bool> BuildStats()
        {
            WorkingMessage = "Gethering Database Statistics";
            IsWorking = true;
            IEnumerable<DatabaseTables> tables = await DeliveryPlusDB.GetAllTables(true);

            FileInfo dbFileInfo = null;
            try
            {
                dbFileInfo = new FileInfo(DeliveryPlusDB.DatabaseFilename);
            }
            catch { }
            if (dbFileInfo != null)
            {
                DBFileSize = dbFileInfo.Length;
                DBFileLocation = dbFileInfo.DirectoryName;
                DBFileName = dbFileInfo.Name;
            }
            foreach (string fName in Directory.EnumerateFiles(DBFileLocation))
            {
                FileInfo fi = new FileInfo(fName);
                // The name check excludes the main file itself, which is already counted in the
                // line above.
                if ((fi != null) && (fi.Name.StartsWith(DBFileName)) && (fi.Name != DBFileName))
                {
                    DBFileSize += fi.Length;
                }
            }

            // Assigned last so the setter recomputes RecordCount only after the file details are
            // in place.
            TablesList = new List<DatabaseTables>(tables);
            IsWorking = false;
            return true;
        }

    }
}
