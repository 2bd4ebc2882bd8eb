using System;
using System.Linq;
using System.Threading.Tasks;
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Helpers;
using DeliveryPlus.Core.ViewModels;
using Xunit;

namespace DeliveryPlus.Tests
{
    /// <summary>The screens' jobs that need no server, started the way the app starts.</summary>
    public class CoreScreenTests
    {
        [Fact]
        public async Task AcceptingThePrivacyPolicyOpensTheMainScreen()
        {
            await Device.Start();
            var policy = Assert.IsType<PrivacyPolicyViewModel>(Device.Top);

            policy.AcceptPrivacyPolicy = true;
            policy.AllowCamera = true;
            policy.AllowMicrophone = true;
            policy.ValidateAndSaveCommand.Execute(null);

            await Device.Until(() => Device.Top is MainViewModel);
            Assert.True(Settings.PrivacyPolicyAccepted);
            Assert.True(Settings.AllowCamera);
        }

        [Fact]
        public async Task ThePrivacyPolicyIsRefusedUntilItsBoxIsChecked()
        {
            await Device.Start();
            var policy = Assert.IsType<PrivacyPolicyViewModel>(Device.Top);

            policy.ValidateAndSaveCommand.Execute(null);

            await Device.Until(() => Device.Dialogs.Saw("You must accept privacy policy"));
            Assert.Same(policy, Device.Top);
            Assert.False(Settings.PrivacyPolicyAccepted);
        }

        [Fact]
        public async Task TheSetupScreenSavesTheServerSettingsAndRefusesABadAddress()
        {
            await Device.Start(() => Settings.PrivacyPolicyAccepted = true);
            var main = Assert.IsType<MainViewModel>(Device.Top);
            main.ShowSetupCommand.Execute(null);
            await Device.Until(() => Device.Top is SetupViewModel);
            var setup = (SetupViewModel)Device.Top;

            setup.SystemID = "DPTEST";
            setup.InternalIP = "300.1.2.3";
            setup.InternalPort = 1951;
            setup.AllowCamera = true;
            setup.AllowMicrophone = true;
            setup.ValidateAndSaveCommand.Execute(null);
            await Device.Until(() => Device.Dialogs.Saw("Internal IP is Invalid"));
            Assert.Same(setup, Device.Top);
            Assert.Equal(string.Empty, Settings.SystemID);

            setup.InternalIP = "127.0.0.1";
            setup.ValidateAndSaveCommand.Execute(null);

            await Device.Until(() => Device.Top is MainViewModel);
            Assert.Equal("DPTEST", Settings.SystemID);
            Assert.Equal("127.0.0.1", Settings.InternalIP);
            Assert.Equal(1951, Settings.InternalPort);
        }

        [Fact]
        public async Task PurgingTheCommLogDropsEntriesOlderThanAWeek()
        {
            await Device.Start(() => Settings.PrivacyPolicyAccepted = true);
            var main = Assert.IsType<MainViewModel>(Device.Top);
            await DeliveryPlusDB.SaveItemAsync(new CommLogEntry { CommandID = Guid.NewGuid(), Source = "test", Message = "old", StampDTTM = DateTime.Now.AddDays(-10) });
            await DeliveryPlusDB.SaveItemAsync(new CommLogEntry { CommandID = Guid.NewGuid(), Source = "test", Message = "new", StampDTTM = DateTime.Now });

            main.ShowCommLogCommand.Execute(null);
            await Device.Until(() => Device.Top is CommLogViewModel);
            ((CommLogViewModel)Device.Top).PurgeLogCommand.Execute(null);

            await Device.Until(() => Device.Dialogs.Saw("Deleted 1 records"));
            var left = (await DeliveryPlusDB.GetAllCommLogEntries()).Select(e => e.Message).ToList();
            Assert.Contains("new", left);
            Assert.DoesNotContain("old", left);
        }
    }
}
