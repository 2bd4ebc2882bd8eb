// Stand-in part: the phone's storage. Everything a device keeps (settings, files, database,
// outbox, printers, nearby devices) lives under one folder: ANDROID_STUB_DIR, or a folder in
// the system temp dir.
using System.IO;

namespace AndroidStub
{
    public static class DeviceStorage
    {
        public static string Root
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("ANDROID_STUB_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Path.GetTempPath(), "android-stub");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Folder(string name)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
