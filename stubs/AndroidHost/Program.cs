// The app's start on this machine: dotnet run --project stubs/AndroidHost
// Reads one action a line from standard input and ends at quit or at the end of its input.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone(Console.Out);
            phone.Launch();
            phone.Show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!phone.Do(line))
                    break;
            }
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
