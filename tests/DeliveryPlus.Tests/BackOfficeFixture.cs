using System;
using System.IO;
using BackOffice;

namespace DeliveryPlus.Tests
{
    /// <summary>The back-office stand-in on a free loopback port, with its own copy of the test routes.</summary>
    public class BackOfficeFixture : IDisposable
    {
        public BackOfficeFixture()
        {
            var dataFile = Path.Combine(Device.Folder, "backoffice-" + Guid.NewGuid().ToString("N") + ".txt");
            Directory.CreateDirectory(Device.Folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "routes.txt"), dataFile);
            Server = new BackOfficeServer(dataFile, 0);
            Server.Start();
        }

        public BackOfficeServer Server { get; }

        public string Uploads => File.Exists(Server.UploadFile) ? File.ReadAllText(Server.UploadFile) : string.Empty;

        public void Dispose() => Server.Stop();
    }
}
