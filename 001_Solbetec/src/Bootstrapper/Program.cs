/*
 * Entry point for the setup bootstrapper. A named global mutex lets only one instance run on the
 * machine. The process builds the main form from the command-line arguments, shows it only while
 * the form's exitCode is still 0, and returns that exit code. A second instance shows a message
 * instead and returns 109.
 */
using System;
using System.Windows.Forms;
using Bootstrapper;

namespace Bootstrapper
{
    static class Program
    {
        public static bool installOnAllPlatforms = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Only the second argument, args[1], is compared with "ioap". The first argument is
            // not checked here, and all arguments are still passed to Form1.
            if (args.Length > 1)
            {
                if (args[1] == "ioap")
                {
                    installOnAllPlatforms = true;
                }
            }
            bool isUnique = true;
            string MUTEX_NAME = "Global\\SOS2012Bootstrapper";
            // The "Global\" prefix makes the name visible across Windows sessions. isUnique is
            // true only when this call created the mutex. The using block keeps the mutex alive
            // until the form closes.
            using (System.Threading.Mutex mutex = new System.Threading.Mutex(true, MUTEX_NAME, out isUnique))
            {
                if (isUnique)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Form1 bootstrapper = new Form1(args);
                    try
                    {
                        // The Form1 constructor may already have set a nonzero exitCode. In that
                        // case the form is never shown and that code is returned directly.
                        if (bootstrapper.exitCode == 0)
                        {
                            Application.Run(bootstrapper);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error running SOS 7.0 Setup! [" + e.ToString() + "]");
                    }
                    return bootstrapper.exitCode;
                }
                else
                {
                    MessageBox.Show("Solbetec SignOn Soltuions 2012/2016/7.0 Setup is already running!");
                }
            }
            return 109;
        }
    }
}
