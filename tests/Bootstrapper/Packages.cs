using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Bootstrapper
{
    /// <summary>
    /// A folder of its own with the sample packages (built by wixl in build.sh) and a component list.
    /// </summary>
    class Packages
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pkgs" + Guid.NewGuid().ToString("N"));

        public Packages()
        {
            Directory.CreateDirectory(Dir);
            foreach (string msi in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample"), "*.msi"))
            {
                System.IO.File.Copy(msi, Path.Combine(Dir, Path.GetFileName(msi)));
            }
            Environment.SetEnvironmentVariable("MSI_STANDIN_STATE", Path.Combine(Dir, "installed"));
        }

        public string List(string text)
        {
            string file = Path.Combine(Dir, "components.txt");
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// Runs an SQL statement on a package with msibuild (msitools).
        /// </summary>
        public void Sql(string msi, string sql)
        {
            Process p = Process.Start(new ProcessStartInfo("msibuild", Path.Combine(Dir, msi) + " -q \"" + sql.Replace("\"", "\\\"") + "\"") { UseShellExecute = false });
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new Exception("msibuild failed: " + sql);
            }
        }
    }
}
