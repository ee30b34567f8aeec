/*
 * Runs Phone.dll, and optionally WebApi.dll, as child dotnet processes from the test output
 * folder. Run feeds a script on standard input and returns everything the phone printed, standard
 * output then standard error. After cuts that output at the lines where the phone echoes each
 * command as "> command". WithWebApi keeps the web service running only while its callback runs,
 * which is where tests place their Run call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DalroNia.Tests
{
    /// <summary>
    /// Runs the phone (stubs/Phone) in its own process on a script of commands and returns what it showed.
    /// </summary>
    public static class PhoneScript
    {
        /// <summary>
        /// Each call makes a new uniquely named directory under the temp folder, which is left in
        /// place afterwards.
        /// </summary>
        public static string NewDataDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dalronia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string dataDir, string commands, params string[] options)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Phone.dll"), "--data", dataDir }.Concat(options))
            {
                info.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(info))
            {
                // Standard error is read from the start so a full error pipe cannot stall the
                // child.
                var error = process.StandardError.ReadToEndAsync();
                // Carriage returns are removed so Windows line endings do not reach the commands,
                // and quit ends the session after the last one.
                process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                // After three minutes the process and its children are killed; whatever was
                // printed up to then is still returned.
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                }
                // Errors come after the normal output, so they fall inside the screen that After
                // gives for the last command.
                return output.Result + error.Result;
            }
        }

        /// <summary>The last screen printed after the command that starts with the given text.</summary>
        public static string After(string output, string command)
        {
            // LastIndexOf picks the last run of a repeated command, and the match is a prefix:
            // "tap Calc" also finds "> tap Calculate". For "> tap A\nX\n> tap B" and "tap A", the
            // result is "> tap A\nX".
            var start = output.LastIndexOf("> " + command, StringComparison.Ordinal);
            if (start < 0) return string.Empty;
            // Searching from start + 2 skips the match's own "> " so the next echoed command ends
            // the slice.
            var next = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return next < 0 ? output.Substring(start) : output.Substring(start, next - start);
        }

        /// <summary>Runs f while the web service stand-in listens on the app's port with the given key.</summary>
        public static string WithWebApi(string key, string dataDir, Func<string> f)
        {
            // The service listens on fixed port 5080 and writes what it receives into dataDir.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "WebApi.dll"), "--port", "5080", "--key", key, "--data", dataDir })
            {
                info.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(info))
            {
                try
                {
                    // The callback runs only after the service's first line reports that it is
                    // listening.
                    if (!(process.StandardOutput.ReadLine() ?? "").StartsWith("WebApi listening")) throw new InvalidOperationException("the web service stand-in did not start");
                    // The rest of its output is drained in the background so the service does not
                    // block on a full pipe.
                    _ = process.StandardOutput.ReadToEndAsync();
                    return f();
                }
                finally
                {
                    // Runs even when the callback throws, so the port is freed for the next test.
                    process.Kill(true);
                    process.WaitForExit();
                }
            }
        }
    }
}
