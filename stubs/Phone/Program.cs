// Stand-in for the phone: the console front end (options from the command line, the user's commands from stdin, the screen on stdout).
using System;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        private static readonly object Out = new object();

        public static int Main(string[] args)
        {
            PhoneOptions options;
            try
            {
                options = PhoneOptions.Parse(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(PhoneOptions.Usage);
                return 2;
            }

            Device device;
            try
            {
                device = Device.Start(options);
            }
            catch (PhoneException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Print(device.Poll());

            // Live changes (readings, timers, late pages) appear without a command.
            var watcher = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    try { lock (Out) Print(device.Poll()); }
                    catch (PhoneException) { }
                }
            }) { IsBackground = true };
            watcher.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                if (line.Trim().ToLowerInvariant() == "quit") break;
                // The watcher waits while a command runs, so each screen follows its command.
                lock (Out)
                {
                    Console.WriteLine("> " + line.Trim());
                    try
                    {
                        Print(device.Run(line));
                    }
                    catch (PhoneException e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }
                }
                if (device.HasExited) break;
            }
            device.Dispose();
            return 0;
        }

        private static void Print(string screen)
        {
            if (string.IsNullOrEmpty(screen)) return;
            lock (Out) Console.Write(screen);
        }
    }
}
