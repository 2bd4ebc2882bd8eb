// Stand-in for MvvmCross namespaces that the app imports without using a member of them.
namespace MvvmCross.Exceptions
{
    public class MvxException : System.Exception
    {
        public MvxException(string message) : base(message) { }
    }
}

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
    }
}
