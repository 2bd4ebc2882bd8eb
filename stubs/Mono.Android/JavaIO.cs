// Stand-in for Java.IO.File (Mono.Android), over the real file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public partial class File
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Delete()
        {
            // A file that cannot be removed throws here; Java's delete returns false.
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
            return false;
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(Path)) return null;
            return Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray();
        }
    }
}
