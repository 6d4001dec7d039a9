/*
 * Builds a throwaway agent root under the temp folder and drives the agent as a child process. The
 * constructor copies the test output's binaries into bin. Script and Window fill the scripts
 * folder and the window file, and Settings rewrites the machine-wide registry key. Run starts the
 * agent with mono from bin and polls the log file until an expected text appears or about thirty
 * seconds pass. Run uses whatever settings are in the registry at that moment, so Settings must be
 * called first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Tests.RenriLix
{
    /// <summary>
    /// A root as the agent expects it: bin (the agent and what it references), scripts and log, the
    /// stand-in browser's window file, and the logon client's registry settings that point at it.
    /// </summary>
    public class AgentRoot
    {
        public const string ProductKey = "SOFTWARE\\Solbetec\\SignOn Solutions 7.0";
        /// <summary>
        /// A new GUID per instance keeps the roots of separate tests apart.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "root" + Guid.NewGuid().ToString("N"));
        public string Bin { get { return Path.Combine(Dir, "bin"); } }
        public string Windows { get { return Path.Combine(Dir, "windows"); } }
        public string LogFile { get { return Path.Combine(Dir, "log", "renrilix.log"); } }

        public AgentRoot()
        {
            string from = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Bin, "WPF"));
            Directory.CreateDirectory(Path.Combine(Dir, "scripts"));
            Directory.CreateDirectory(Path.Combine(Dir, "log"));
            foreach (string file in Directory.GetFiles(from))
            {
                // Path.GetExtension keeps the leading dot, so .dll, .exe, .config and .so each
                // occur in this string and match.
                if (".dll.exe.config.so".Contains(Path.GetExtension(file)))
                {
                    File.Copy(file, Path.Combine(Bin, Path.GetFileName(file)));
                }
            }
            // The test output must contain a WPF subfolder, because Directory.GetFiles throws on a
            // missing directory.
            foreach (string file in Directory.GetFiles(Path.Combine(from, "WPF")))
            {
                File.Copy(file, Path.Combine(Bin, "WPF", Path.GetFileName(file)));
            }
        }

        public void Script(string name, string source)
        {
            File.WriteAllText(Path.Combine(Dir, "scripts", name), source);
        }

        public void Window(int hwnd, string url)
        {
            // Writes one line holding the handle and the URL separated by a space, replacing any
            // earlier content, so a root holds one window at a time.
            File.WriteAllText(Windows, hwnd + " " + url + "\n");
        }

        /// <summary>
        /// The logon client's settings; without a root path the value is left out.
        /// </summary>
        public void Settings(bool withRootPath, int enableSSO)
        {
            // Deleting first, with throwOnMissing false, starts each call from an empty key.
            // Values from an earlier call or test, such as a root path, do not survive.
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                if (withRootPath)
                {
                    k.SetValue("MSSORootPath", Dir);
                }
                k.SetValue("EnableSSO", enableSSO);
                k.SetValue("DebugLevel", 2);
                // Fixed credential and variable values, which the agent test expects to see in the
                // sample script's log line.
                using (RegistryKey credentials = k.CreateSubKey("Credentials"))
                using (RegistryKey variables = k.CreateSubKey("Variables"))
                {
                    credentials.SetValue("UserName", "alice");
                    variables.SetValue("Domain", "EXAMPLE");
                }
            }
        }

        public string Log()
        {
            try
            {
                // FileShare.ReadWrite lets the test read the log while the agent still has it open
                // for writing.
                using (FileStream fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (IOException)
            {
                // A log file or folder that does not exist yet gives an empty string
                // (FileNotFoundException and DirectoryNotFoundException derive from IOException),
                // so polling simply goes on.
                return "";
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            // At most 300 checks 100 ms apart, about 30 seconds. It returns silently on timeout,
            // and callers find out by asserting on what they read next.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Starts the agent as its own process and stops it once its log holds the text, unless it
        /// ended by itself.
        /// </summary>
        public string Run(string untilLogged, params string[] args)
        {
            // The executable is named relative to the working directory bin, and extra arguments
            // are joined with spaces without quoting.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "RenriLix.exe " + string.Join(" ", args));
            psi.WorkingDirectory = Bin;
            psi.UseShellExecute = false;
            // The agent gets the path of the window file through this environment variable.
            psi.EnvironmentVariables["SHDOCVW_STANDIN_WINDOWS"] = Windows;
            using (Process agent = Process.Start(psi))
            {
                WaitFor(() => Log().Contains(untilLogged));
                try
                {
                    // Killing the agent once the text appears stops it from running on.
                    // WaitForExit then makes sure it has stopped writing before the log is read
                    // for the last time.
                    agent.Kill();
                }
                catch (InvalidOperationException)
                {
                    // The agent ended by itself.
                }
                agent.WaitForExit();
            }
            return Log();
        }
    }
}
