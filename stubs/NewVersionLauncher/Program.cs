// Stand-in for NewVersionLauncher.exe, the maker's updater, which can't be had here.
// It updates nothing: it records the request it gets, printing its arguments and appending
// them as a line to NewVersionLauncher.log in its working folder.
using System;
using System.IO;

namespace NewVersionLauncher
{
    static class Program
    {
        static void Main(string[] args)
        {
            string request = string.Join(" ", args);
            Console.WriteLine(request);
            File.AppendAllText("NewVersionLauncher.log", request + Environment.NewLine);
        }
    }
}
