// Helpers/Settings.cs 
namespace DeliveryPlus.Core.Helpers
{
	using Plugin.Settings;
	using Plugin.Settings.Abstractions;
    using System;

    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Every key carries the DeliveryPlus prefix and a _key suffix. Renaming one leaves the
        /// value saved under the old string unreachable, so its getter falls back to its default.
        /// </summary>
        private const string PrivacyPolicyVersionKey = "DeliveryPlus.PrivacyPolicyVersion_key";
        private const string PrivacyPolicyAcceptedKey = "DeliveryPlus.PrivacyPolicyAccepted_key";
        private const string AllowCameraKey = "DeliveryPlus.AllowCamera_key";
        private const string AllowMicrophoneKey = "DeliveryPlus.AllowMicrophone_key";
        private const string UseVoiceKey = "DeliveryPlus.UseVoice_key";
        private const string UseScannerKey = "DeliveryPlus.UseScanner_key";
        private const string ScannerConnectionAddressKey = "DeliveryPlus.ScannerConnectionAddress_key";
        private const string ScannerNameKey = "DeliveryPlus.ScannerName_key";
        private const string PrinterConnectionAddressKey = "DeliveryPlus.PrinterConnectionAddress_key";
        private const string PrinterConnectionSettingsKey = "DeliveryPlus.PrinterConnectionSettings_key";
        private const string PrinterConnectionTypeKey = "DeliveryPlus.PrinterConnectionType_key";
        private const string PrinterNameKey = "DeliveryPlus.PrinterName_key";
        private const string SettingsSavedKey = "DeliveryPlus.SettingsSaved_key";
        private const string UnitIDKey = "DeliveryPlus.UnitID_key";
        private const string ExternalIPKey = "DeliveryPlus.ExternalIP_key";
        private const string ExternalPortKey = "DeliveryPlus.ExternalPort_key";
        private const string InternalIPKey = "DeliveryPlus.InternalIP_key";
        private const string InternalPortKey = "DeliveryPlus.InternalPort_key";
        private const string AutoRetrieveDeliveriesKey = "DeliveryPlus.AutoRetrieveDeliveries_key";
        private const string DriverKey = "DeliveryPlus.Driver_key";
        private const string AdjustmentEmailKey = "DeliveryPlus.AdjustmentEmail_key";
        private const string SystemIDKey = "DeliveryPlus.SystemID_key";

        /// <summary>
        /// Resolved on every access rather than cached, so each getter and setter goes through the
        /// current platform store that Plugin.Settings provides. Setters write straight to that
        /// store and this class keeps no copy, so a value saved by one caller is what every later
        /// getter reads.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// An empty string means no version has been recorded yet.
        /// </summary>
        public static string PrivacyPolicyVersion
        {
            get => AppSettings.GetValueOrDefault(PrivacyPolicyVersionKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PrivacyPolicyVersionKey, value);
        }

        /// <summary>
        /// Defaults to false, so a fresh install reads as not accepted until a setter stores true.
        /// </summary>
        public static bool PrivacyPolicyAccepted
        {
            get => AppSettings.GetValueOrDefault(PrivacyPolicyAcceptedKey, false);
            set => AppSettings.AddOrUpdateValue(PrivacyPolicyAcceptedKey, value);
        }

        /// <summary>
        /// Camera and microphone permissions both default to false until explicitly stored.
        /// </summary>
        public static bool AllowCamera
        {
            get => AppSettings.GetValueOrDefault(AllowCameraKey, false);
            set => AppSettings.AddOrUpdateValue(AllowCameraKey, value);
        }

        public static bool AllowMicrophone
        {
            get => AppSettings.GetValueOrDefault(AllowMicrophoneKey, false);
            set => AppSettings.AddOrUpdateValue(AllowMicrophoneKey, value);
        }

        /// <summary>
        /// Off by default, like most flags here.
        /// </summary>
        public static bool UseVoice
        {
            get => AppSettings.GetValueOrDefault(UseVoiceKey, false);
            set => AppSettings.AddOrUpdateValue(UseVoiceKey, value);
        }

        /// <summary>
        /// Unlike the other flags, this one defaults to true, so the scanner counts as in use until
        /// it is switched off.
        /// </summary>
        public static bool UseScanner
        {
            get => AppSettings.GetValueOrDefault(UseScannerKey, true);
            set => AppSettings.AddOrUpdateValue(UseScannerKey, value);
        }

        /// <summary>
        /// Stays false until a caller stores true.
        /// </summary>
        public static bool SettingsSaved
        {
            get => AppSettings.GetValueOrDefault(SettingsSavedKey, false);
            set => AppSettings.AddOrUpdateValue(SettingsSavedKey, value);
        }

        /// <summary>
        /// An empty string stands for an unset system identity.
        /// </summary>
        public static string SystemID
        {
            get => AppSettings.GetValueOrDefault(SystemIDKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(SystemIDKey, value);
        }

        /// <summary>
        /// Off by default, so deliveries are not fetched automatically until this is enabled.
        /// </summary>
        public static bool AutoRetrieveDeliveries
        {
            get => AppSettings.GetValueOrDefault(AutoRetrieveDeliveriesKey, false);
            set => AppSettings.AddOrUpdateValue(AutoRetrieveDeliveriesKey, value);
        }

        /// <summary>
        /// Reads return Guid.Empty both when nothing is stored and when the read throws, because
        /// the catch swallows any exception. Callers see the same Guid.Empty in either case.
        /// </summary>
        public static Guid UnitID
        {
           get
            {
                Guid _UnitID = Guid.Empty;

                try
                {
                    _UnitID = AppSettings.GetValueOrDefault(UnitIDKey, Guid.Empty);
                }
                catch{}
                
                return _UnitID;
           }
            // The setter has no such guard, so a failing write reaches the caller.
            set => AppSettings.AddOrUpdateValue(UnitIDKey, value);
        }

        /// <summary>
        /// Empty until configured. The address format is not checked here.
        /// </summary>
        public static string ExternalIP
        {
            get => AppSettings.GetValueOrDefault(ExternalIPKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(ExternalIPKey, value);
        }

        /// <summary>
        /// When unset, both ports fall back to CommServer.Server.DefaultConnectionPort, so the
        /// external and internal ports are equal until either is saved.
        /// </summary>
        public static int ExternalPort
        {
            get => AppSettings.GetValueOrDefault(ExternalPortKey, CommServer.Server.DefaultConnectionPort);
            set => AppSettings.AddOrUpdateValue(ExternalPortKey, value);
        }

        public static string InternalIP
        {
            get => AppSettings.GetValueOrDefault(InternalIPKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(InternalIPKey, value);
        }

        public static int InternalPort
        {
            get => AppSettings.GetValueOrDefault(InternalPortKey, CommServer.Server.DefaultConnectionPort);
            set => AppSettings.AddOrUpdateValue(InternalPortKey, value);
        }

        /// <summary>
        /// An empty string means no driver is stored.
        /// </summary>
        public static string Driver
        {
            get => AppSettings.GetValueOrDefault(DriverKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(DriverKey, value);
        }

        /// <summary>
        /// Scanner address and name default to empty strings until a scanner is saved.
        /// </summary>
        public static string ScannerConnectionAddress
        {
            get => AppSettings.GetValueOrDefault(ScannerConnectionAddressKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(ScannerConnectionAddressKey, value);
        }

        public static string ScannerName
        {
            get => AppSettings.GetValueOrDefault(ScannerNameKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(ScannerNameKey, value);
        }

        /// <summary>
        /// Kept in the store as its int value and cast back on read. An unset entry therefore
        /// becomes the PrinterConnTypes member with value 0, and a stored number that matches no
        /// member still casts without error into an undefined enum value.
        /// </summary>
        public static PrinterConnTypes PrinterConnectionType
        {
            get => (PrinterConnTypes)AppSettings.GetValueOrDefault(PrinterConnectionTypeKey, 0);
            set => AppSettings.AddOrUpdateValue(PrinterConnectionTypeKey, (int)value);
        }

        /// <summary>
        /// Printer address and name default to empty strings, like the scanner fields.
        /// </summary>
        public static string PrinterConnectionAddress
        {
            get => AppSettings.GetValueOrDefault(PrinterConnectionAddressKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PrinterConnectionAddressKey, value);
        }

        public static string PrinterName
        {
            get => AppSettings.GetValueOrDefault(PrinterNameKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PrinterNameKey, value);
        }

        /// <summary>
        /// Held as one opaque string. Any structure inside it is left to the code that reads it.
        /// </summary>
        public static string PrinterConnectionSettings
        {
            get => AppSettings.GetValueOrDefault(PrinterConnectionSettingsKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PrinterConnectionSettingsKey, value);
        }

        /// <summary>
        /// Empty until an address is stored. Nothing here checks its format.
        /// </summary>
        public static string AdjustmentEmail
        {
            get => AppSettings.GetValueOrDefault(AdjustmentEmailKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AdjustmentEmailKey, value);
        }

    }    
}
