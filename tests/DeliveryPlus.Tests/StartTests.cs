/*
 * Checks the app's start-up flow: the privacy policy on a fresh start, the checkbox needed to
 * accept it, the setup screen's address check, and the stretch reminder switched on by Control
 * records. Each test starts with Device.Start, drives the phone with text commands through
 * Device.Do, and waits with Reach or Until. It then checks the rendered screen text, the dialogs
 * seen and Settings.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.Helpers;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The app's start on the Android host stand-in, and the first screens on it.</summary>
    public class StartTests
    {
        [Fact]
        public async Task TheStartOpensThePrivacyPolicy()
        {
            // Without arguments the policy is not yet accepted, so its screen comes first.
            await Device.Start();

            Device.Shows("== Privacy Policy ==", Device.Phone.Render());
        }

        [Fact]
        public async Task ThePrivacyPolicyPageOpensInTheBrowserOrItsAddressIsShown()
        {
            await Device.Start();
            // Launched intents are written to this file. Deleting it first means only this tap's
            // intent is read.
            var intents = Path.Combine(Device.Folder, "intents.txt");
            File.Delete(intents);
            Device.Do("tap buttonViewPrivacyPolicy");
            Assert.Contains("android.intent.action.VIEW http://www.privacy-host.example/DeliveryPlusPrivacyPolicy", File.ReadAllText(intents));

            // A phone that can't start the browser: the driver is given the address.
            File.Delete(intents);
            // A directory at the file's path makes writing the intent fail, which acts as a phone
            // that cannot open the browser. It is removed in finally.
            Directory.CreateDirectory(intents);
            try
            {
                Device.Do("tap buttonViewPrivacyPolicy");
                await Device.Until(() => Device.Dialogs.Saw("WARNING: Unable to open web page."));
            }
            finally
            {
                Directory.Delete(intents);
            }
        }

        [Fact]
        public async Task AcceptingThePrivacyPolicyOnItsScreenOpensTheMainScreen()
        {
            await Device.Start();
            Device.Do("check checkBoxPrivacyPolicyAccept");
            Device.Do("check switchCamera");
            Device.Do("check switchMicrophone");
            // Reach performs the tap and then waits for the main screen.
            var screen = await Device.Reach("== Delivery Plus ==", "tap btnAccept");
            Device.Shows("[ibtnRefresh]", screen);
            Assert.True(Settings.PrivacyPolicyAccepted);
        }

        [Fact]
        public async Task ThePrivacyPolicyIsRefusedUntilItsBoxIsChecked()
        {
            await Device.Start();
            Device.Do("tap btnAccept");

            await Device.Until(() => Device.Dialogs.Saw("You must accept privacy policy"));
            Device.Shows("== Privacy Policy ==", Device.Phone.Render());
            Assert.False(Settings.PrivacyPolicyAccepted);
        }

        [Fact]
        public async Task TheSetupScreenSavesTheServerSettingsAndRefusesABadAddress()
        {
            // AcceptedPrivacyPolicy makes the start skip the policy screen.
            await Device.Start(Device.AcceptedPrivacyPolicy);
            await Device.Reach("== Setup ==", "tap ibtnSettings");
            // 300 is outside the 0–255 range of an IPv4 octet, so the address is rejected.
            Device.Do("type txtSystemID DPTEST", "type txtInternalIP 300.1.2.3", "type txtInternalPort 1951", "tap btnSaveSettings");
            await Device.Until(() => Device.Dialogs.Saw("Internal IP is Invalid"));
            Device.Shows("== Setup ==", Device.Phone.Render());
            // A rejected address leaves every setting unsaved, including the system ID typed with
            // it.
            Assert.Equal(string.Empty, Settings.SystemID);

            // The other fields keep their typed values, so only the address is retyped before
            // saving again.
            await Device.Reach("== Delivery Plus ==", "type txtInternalIP 127.0.0.1", "tap btnSaveSettings");
            Assert.Equal("DPTEST", Settings.SystemID);
            Assert.Equal("127.0.0.1", Settings.InternalIP);
            Assert.Equal(1951, Settings.InternalPort);
        }

        [Fact]
        public async Task TheStretchReminderOpensAfterItsIntervalAndClosesWithBack()
        {
            await Device.Start(Device.AcceptedPrivacyPolicy);
            await DeliveryPlusDB.AddRecordToDatabase("Control", "EnableStretchWarning\tB\tYes");
            await DeliveryPlusDB.AddRecordToDatabase("Control", "StretchWarningInterval\tI\t2");
            // The Control records are read at start, so the restart is needed for the reminder to
            // be scheduled.
            await Device.Restart();

            await Device.Reach("== Please Stretch ==");
            // Back closes the reminder and returns to the main screen.
            await Device.Reach("== Delivery Plus ==", "back");
        }
    }
}
