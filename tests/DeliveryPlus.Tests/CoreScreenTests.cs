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
        public async Task PurgingTheCommLogDropsEntriesOlderThanAWeek()
        {
            await Device.Start(Device.AcceptedPrivacyPolicy);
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
