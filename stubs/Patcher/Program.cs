// Stand-in for the program's patcher (Patcher.exe / Patcher_32.exe on Windows, Patcher.app on the
// Mac), the updater of the product's own installation that the program starts before it quits
// ("Update now"). It updates nothing: it records that it was started, when, in which folder and
// with which arguments, one line in Patcher.log in its working folder (the patcher folder).
using System;
using System.IO;

namespace Patcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var line = $"{DateTime.UtcNow:O} started in {Environment.CurrentDirectory} with: {string.Join(" ", args)}";
            File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "Patcher.log"), line + Environment.NewLine);
            Console.WriteLine("patcher stand-in: " + line);
            return 0;
        }
    }
}
