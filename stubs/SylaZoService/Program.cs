// Command-line host for the SylaZoService stand-in (see Service.cs): a stand-in for the
// Windows service SYLAZO_SERVICE, used on machines where that service is not available.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SylaZoService
{
    /// <summary>
    /// Reads option/value pairs over defaults, needs existing --local and --remote folders and a
    /// --profiledb value, then runs Service on localhost (port 52718 by default, as in ServiceURL)
    /// until Ctrl+C; bad input prints usage and returns 2.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> Options = new Dictionary<string, string>
            {
                ["--port"] = "52718", ["--local"] = null, ["--remote"] = null,
                ["--profiledb"] = null, ["--remote-name"] = "REMOTE-PC", ["--googledrive"] = ""
            };
            for (int i = 0; i < args.Length; i += 2)
            {
                if (!Options.ContainsKey(args[i]) || i + 1 >= args.Length)
                {
                    return Usage("unknown option or missing value: " + args[i]);
                }
                Options[args[i]] = args[i + 1];
            }
            if (!int.TryParse(Options["--port"], out int Port))
            {
                return Usage("--port needs a number");
            }
            if (!Directory.Exists(Options["--local"] ?? "") || !Directory.Exists(Options["--remote"] ?? "") || Options["--profiledb"] == null)
            {
                return Usage("--local and --remote (existing folders) and --profiledb are required");
            }

            string Prefix = "http://localhost:" + Port + "/";
            using (ManualResetEvent Stop = new ManualResetEvent(false))
            using (Service Service = new Service(Prefix, Options["--local"], Options["--remote"], Options["--profiledb"],
                Options["--remote-name"], Options["--googledrive"]))
            {
                Console.CancelKeyPress += (Sender, e) =>
                {
                    e.Cancel = true;
                    Stop.Set();
                };
                Service.Start();
                Console.WriteLine("SylaZoService stand-in listening on " + Prefix);
                Stop.WaitOne();
            }
            return 0;
        }

        private static int Usage(string Message)
        {
            Console.Error.WriteLine("SylaZoService: " + Message);
            Console.Error.WriteLine("usage: SylaZoService --local DIR --remote DIR --profiledb FILE "
                + "[--port N] [--remote-name NAME] [--googledrive PATH]");
            return 2;
        }
    }
}
