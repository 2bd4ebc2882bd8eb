/*
 * Loads communication log entries from the local database and groups them by calendar day for a
 * list view. It also lets the user purge entries or email the log. Initialize reads a control flag
 * that gates emailing, resets the busy flags and loads the list, and Start loads it again. Each
 * load or purge sets RunningMessage and IsLoading, and IsRunning is derived from IsLoading and
 * IsPurging so a view can bind one busy indicator. Sending formats the same entries as XML lines
 * and either attaches them as a saved file or writes them into the message body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Messaging;

namespace DeliveryPlus.Core.ViewModels
{
    public class CommLogViewModel : BaseViewModel<BaseViewParameters, object>
    {
        /// <summary>
        /// Day groups, newest day first. The list is replaced on each reload rather than changed in
        /// place.
        /// </summary>
        private List<GroupedCommLogEntry> _commLogList;
        private bool _isLoading;
        private bool _isPurging;
        private bool _isRunning;
        private string _runningMessage;
        private MvxCommand _purgeLogCommand;
        private MvxCommand _sendLogToSupportCommand;
        private MvxCommand _reloadLogListCommand;

        public List<GroupedCommLogEntry> CommLogList
        {
            get
            {
                return _commLogList;
            }
            set
            {
                _commLogList = value;
                // The list is swapped rather than modified, so this raise is what makes a bound
                // view refresh.
                RaisePropertyChanged(() => CommLogList);
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetProperty(ref _isLoading, value);
                // IsRunning stays true while either flag is true. For example, IsLoading set to
                // false while IsPurging is true leaves IsRunning true.
                IsRunning = IsLoading || IsPurging;
            }
        }

        public bool IsPurging
        {
            get
            {
                return _isPurging;
            }
            set
            {
                SetProperty(ref _isPurging, value);
                IsRunning = IsPurging || IsLoading;
            }
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            // Private because its value only ever comes from the two flag setters.
            private set
            {
                SetProperty(ref _isRunning, value);
            }
        }

        public string RunningMessage
        {
            get
            {
                return _runningMessage;
            }
            set
            {
                SetProperty(ref _runningMessage, value);
            }
        }

        public ICommand PurgeLogCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                _purgeLogCommand = _purgeLogCommand ?? new MvxCommand(async () => { await PurgeLog(); });
                return _purgeLogCommand;
            }
        }

        public ICommand SendLogToSupportCommand
        {
            get
            {
                _sendLogToSupportCommand = _sendLogToSupportCommand ?? new MvxCommand(async () => { await SendLogToSupport(); });
                return _sendLogToSupportCommand;
            }
        }

        public ICommand ReloadLogListCommand
        {
            get
            {
                _reloadLogListCommand = _reloadLogListCommand ?? new MvxCommand(async () => { await ReloadLogList(); });
                return _reloadLogListCommand;
            }
        }


        private bool _enableEmailToSupport;

        public bool EnableEmailToSupport
        {
            get
            {
                return _enableEmailToSupport;
            }
            // Only Initialize sets this, from the database control row.
            private set
            {
                SetProperty(ref _enableEmailToSupport, value);
            }
        }

        public CommLogViewModel(IMvxNavigationService navigationService) : base(navigationService) { }

        public override void Prepare(BaseViewParameters parameter)
        {
        }

        public override async Task Initialize()
        {
            var cntrl = await DeliveryPlusDB.GetControl("EnableEmailToSupport");
            // A missing control row leaves emailing off; only a row whose bValue is true enables
            // it.
            EnableEmailToSupport = cntrl != null ? cntrl.bValue : false;
            IsLoading = false;
            IsPurging = false;
            RunningMessage = string.Empty;
            await ReloadLogList();
        }

        public override async void Start()
        {
            base.Start();
            // Start reloads as well, so the list is refreshed each time the view starts, on top of
            // the load at the end of Initialize.
            await ReloadLogList();
        }

        /// <summary>
        /// A group of entries that is itself the list bound to the view. LongName is the long date
        /// used as a header, and ShortName is the short date string used as the grouping key.
        /// </summary>
        public class GroupedCommLogEntry : List<CommLogEntry>
        {
            public string LongName { get; set; }
            public string ShortName { get; set; }
            public GroupedCommLogEntry(IEnumerable<CommLogEntry> collection) : base(collection) { }
            public GroupedCommLogEntry() { }
        }

        /// <summary>
        /// Produces one XML element per entry. The source and message are escaped, so a quote,
        /// ampersand or angle bracket in them keeps the element well-formed.
        /// </summary>
        private async Task<string[]> GetCommLogData()
        {
            var outData = new List<string>();
            // Entries are written in the order the database returns them, unsorted, unlike the
            // on-screen list.
            var DBCommLog = new List<CommLogEntry>(await DeliveryPlusDB.GetAllCommLogEntries());

            foreach (var cll in DBCommLog)
            {
                // StampDTTM and CommandID are written with their default string forms, so the date
                // text follows the current culture.
                outData.Add($"<CommLogEntry CommandID=\"{cll.CommandID}\" StampDTTM=\"{cll.StampDTTM}\" Source=\"{System.Security.SecurityElement.Escape(cll.Source)}\" Message=\"{System.Security.SecurityElement.Escape(cll.Message)}\"/>");
            }

            return outData.ToArray();
        }

        private async Task SendLogToSupport()
        {
            // When emailing is disabled the command does nothing and shows no message.
            if (this.EnableEmailToSupport)
            {
                var CommLogData = await GetCommLogData();
                string FilePath = string.Empty;
                IFileService FS = null;

                try
                {
                    // Resolve throws when no IFileService is registered; the exception is
                    // swallowed and FS stays null, which leads to the inline-body path below.
                    FS = MvvmCross.Mvx.IoCProvider.Resolve<IFileService>();
                }
                catch (Exception) { }

                // If the device cannot send email, nothing is saved or sent.
                if (CrossMessaging.Current.EmailMessenger.CanSendEmail)
                {
                    if (FS != null)
                    {
                        FilePath = await FS.SaveTextAsync("CommLog.xml", CommLogData);
                    }

                    var Message = new EmailMessageBuilder()
                        .To("support@vendor.example")
                        .Subject("Delivery Plus Communications Log");

                    // FilePath stays empty either when there is no file service or when
                    // SaveTextAsync returned an empty path. In that case the XML lines are joined
                    // into the body instead of being attached.
                    if (string.IsNullOrEmpty(FilePath))
                    {
                        Message = Message.Body("Communications log generated from unit ID : " + Settings.UnitID + System.Environment.NewLine +
                            System.Environment.NewLine +
                            string.Join(System.Environment.NewLine, CommLogData));
                    }
                    else
                    {
                        Message = Message.Body("Communications log generated from unit ID : " + Settings.UnitID)
                            .WithAttachment(FilePath, "text");
                    }

                    CrossMessaging.Current.EmailMessenger.SendEmail(Message.Build());
                }
            }
        }

        private async Task PurgeLog()
        {
            RunningMessage = "Purging Log Entries ...";
            IsLoading = true;
            var recordsDeleted = await DeliveryPlusDB.PurgeCommLogEntries(7);
            // The list is reloaded before the alert, so the count is shown over the already
            // updated list. ReloadLogList also clears IsLoading itself.
            await ReloadLogList();
            IsLoading = false;
            await App.DisplayAlertAsync(string.Empty, string.Format("Deleted {0} records", recordsDeleted), "OK", "", "");
        }

        private async Task ReloadLogList()
        {
            RunningMessage = "Loading Log Entries ...";
            IsLoading = true;

            try
            {
                var DBCommLog = new List<CommLogEntry>(await DeliveryPlusDB.GetAllCommLogEntries());
                List<GroupedCommLogEntry> GroupedList = new List<GroupedCommLogEntry>();

                // Sorting newest first before grouping means groups are created in newest-day
                // order, and entries within each group are newest first too.
                foreach (var log in DBCommLog.OrderByDescending(x => x.StampDTTM))
                {
                    // The key is the short date string in the current culture. The lookup scans
                    // the existing groups for each entry.
                    var group = GroupedList.FirstOrDefault(g => g.ShortName == log.StampDTTM.ToString("d"));

                    if (group == null)
                    {
                        group = new GroupedCommLogEntry()
                        {
                            LongName = log.StampDTTM.ToString("D"),
                            ShortName = log.StampDTTM.ToString("d")
                        };

                        group.Add(log);
                        GroupedList.Add(group);
                    }
                    else
                    {
                        group.Add(log);
                    }
                }

                CommLogList = GroupedList;
            }
            catch { }

            // Any failure above leaves the previous CommLogList in place, but the busy flag is
            // still cleared here.
            IsLoading = false;
        }
    }
}
