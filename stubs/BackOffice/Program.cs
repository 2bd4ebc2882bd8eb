// The back-office stand-in's start: dotnet run --project stubs/BackOffice -- <data file> [port]
using System;
using System.Threading;

namespace BackOffice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BackOffice <data file> [port]");
                return 2;
            }
            var server = new BackOfficeServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 1950);
            server.Start();
            Console.WriteLine("Back office on 127.0.0.1:" + server.Port + ", data " + args[0] + ", uploads " + server.UploadFile);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
