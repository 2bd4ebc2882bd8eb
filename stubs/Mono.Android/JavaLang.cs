// Stand-in for Java.Lang, Java.Util and Java.IO extras of Mono.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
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
