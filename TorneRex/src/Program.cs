using System;
using System.Diagnostics;

namespace TorneRex
{
    class Program
    {
        static void Main(string[] args)
        {
            Process gup = new Process();
            // With shell execute on by default, WorkingDirectory is also where the relative
            // GUP.exe is found.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                FileName = "GUP.exe"
            };
            gup.StartInfo = startInfo;
            // Main returns without waiting, so the updater keeps running after this exits.
            gup.Start();
        }
    }
}
