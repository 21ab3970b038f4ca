using System;
using System.Diagnostics;

namespace QUABEVEL
{
    /// <summary>
    /// Static helpers that run an external program hidden and return false instead of throwing
    /// when it cannot be started.
    /// </summary>
    public static class Class_CallExternal
    {
        /// <summary>
        /// Runs the program and returns its standard output split on SplitChar, empty parts
        /// dropped. When the program cannot start, the output is a zero-length array, never null.
        /// Wait also waits for the program to exit.
        /// </summary>
        internal static bool Process_ExecuteInfo(string FileName, string Arguments, bool Wait, char SplitChar, out string[] OutputLines)
        {
            OutputLines = new string[0];
            try
            {
                ProcessStartInfo Info = new ProcessStartInfo(FileName, Arguments);
                Info.UseShellExecute = false;
                Info.CreateNoWindow = true;
                Info.RedirectStandardOutput = true;
                using (Process Program = Process.Start(Info))
                {
                    // Reading to the end returns once the program closes its output.
                    string Output = Program.StandardOutput.ReadToEnd();
                    if (Wait)
                        Program.WaitForExit();
                    OutputLines = Output.Split(new char[] { SplitChar }, StringSplitOptions.RemoveEmptyEntries);
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Runs the program, with its window shown or hidden, and optionally waits for it to exit.
        /// </summary>
        internal static bool Process_ExecuteInfo(string FileName, string Arguments, bool Wait, bool Show)
        {
            try
            {
                ProcessStartInfo Info = new ProcessStartInfo(FileName, Arguments);
                Info.UseShellExecute = false;
                Info.CreateNoWindow = !Show;
                using (Process Program = Process.Start(Info))
                {
                    if (Wait)
                        Program.WaitForExit();
                }
                return true;
            }
            catch { }
            return false;
        }
    }
}
