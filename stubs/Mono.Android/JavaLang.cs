// Stand-in for Java.Lang, Java.Util and Java.IO extras of Mono.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// On a phone without Zebra's EMDK (no-emdk.txt in the device folder), a Java class that
        /// implements one of the EMDK's interfaces can't be loaded, so creating it fails.
        /// </summary>
        protected Object()
        {
            if (Array.Exists(GetType().GetInterfaces(), i => i.FullName.StartsWith("Symbol.XamarinEMDK."))
                && System.IO.File.Exists(System.IO.Path.Combine(AndroidStub.DeviceStorage.Root, "no-emdk.txt")))
                throw new NoClassDefFoundError("com/symbol/emdk/EMDKManager$EMDKListener");
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class NoClassDefFoundError : Exception
    {
        public NoClassDefFoundError(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly string _tag;

        public Locale(string tag)
        {
            _tag = tag;
        }

        /// <summary>The device locale is en-US.</summary>
        public static Locale Default { get; } = new Locale("en_US");

        public override string ToString() => _tag;
    }

    public class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        public UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString();
        public override bool Equals(object obj) => obj is UUID u && u._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public partial class File
    {
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Mkdir()
        {
            if (System.IO.Directory.Exists(Path)) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
    }
}
