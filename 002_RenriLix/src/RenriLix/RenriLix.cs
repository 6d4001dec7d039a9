/*
 * Runs a single tray-resident process that compiles and loads C# script plug-ins and relays
 * Internet Explorer browser events to them. Main takes a session-wide mutex and builds the object,
 * whose run method parses the switches, asks interOp for the root path and credentials, compiles
 * and loads the scripts, and shows the tray icon. It then starts a polling thread and blocks in
 * the message loop. The polling thread attaches three event handlers to every new browser window.
 * Each handler copies its ref arguments into an event-args object, passes it to the matching On...
 * dispatcher, and copies the results back. The shared ssoDisabled flag, toggled from the tray
 * menu, silences all of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections;
using System.Drawing;
using System.Security.Cryptography;

namespace RenriLix
{
    public class RenriLix : IRenriLix
    {
        /// <summary>
        /// Cleared by --dontLoadScriptsOnStartup, which the "Restart without loading scripts" menu
        /// item passes to the new process.
        /// </summary>
        private bool loadScriptsOnStartup = true;
        /// <summary>
        /// Read by the browser handlers and the polling thread, and written on the UI thread by the
        /// Disable menu item and by startup switches.
        /// </summary>
        private bool ssoDisabled;
        /// <summary>
        /// Set only after loadScriptAssemblies returns without throwing. While it is set, the "Load
        /// scripts" menu item stays hidden.
        /// </summary>
        private bool scriptsLoaded;
        private ContextMenuStrip cms = new ContextMenuStrip();
        private NotifyIcon notifyIcon;
        /// <summary>
        /// These menu item fields are replaced each time displayTrayMenu runs, so they always refer
        /// to the items in the current menu.
        /// </summary>
        private ToolStripMenuItem tsmiDisable;
        private ToolStripMenuItem tsmiRestartWithoutLoadingScripts;
        private ToolStripMenuItem tsmiLoadScripts;
        private ToolStripSeparator tsmiSeperator1;
        // Logging
        private Log log;
        // Paths
        private String rootPath = "";
        private String scriptsPath = "";
        private String binPath = "";
        private String logPath = "";
        private IInterOp.LogonMode logonMode;
        /// <summary>
        /// Keyed by the script object itself. Values are enumerated to build the menu, one entry
        /// per loaded script.
        /// </summary>
        private Hashtable ssoScripts = new Hashtable();
        /// <summary>
        /// Keyed by browser window handle, so a window's events are hooked only the first time it
        /// is seen.
        /// </summary>
        private Hashtable ieWindows = new Hashtable();
        private Thread windowEventsThread;
        private IInterOp interOp;
        private Mutex mutex = new Mutex();

        /* The following methods are used by the SOS (and custom) scripts. */
        public override IInterOp.LogonMode getLogonMode()
        {
            return this.logonMode;
        }

        public override string VMGetSingleValueVariable(string variableName)
        {
            // interOp is created in run, so scripts can call this only after startup has reached
            // that point.
            return interOp.VMGetSingleValueVariable(variableName);
        }
        /* end */

        private string ProcessDir()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        private void NavigateComplete2EventHandler(object sender, ref object e)
        {
            if (ssoDisabled == true) return;

            // The ref argument is copied in and back out afterwards, so a script can replace e.
            // The value is copied back even when the script throws.
            ENavigateComplete2EventArgs eEventArgs = new ENavigateComplete2EventArgs();
            eEventArgs.sender = sender;
            eEventArgs.e = e;
            try
            {
                this.OnENavigateComplete2(eEventArgs);
            }
            catch (Exception exc)
            {
                log.send(Log.LogLevel.ERROR, "NavigateComplete2EventHandler Exception: " + exc.ToString());
            }
            e = eEventArgs.e;
        }

        private void BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            // When disabled, the method returns before touching the ref arguments, so the browser
            // continues with its original URL and with Cancel unchanged.
            if (ssoDisabled == true) return;

            EBeforeNavigate2EventArgs eEventArgs = new EBeforeNavigate2EventArgs();
            eEventArgs.pDisp = pDisp;
            eEventArgs.URL = URL;
            eEventArgs.Flags = Flags;
            eEventArgs.TargetFrameName = TargetFrameName;
            eEventArgs.PostData = PostData;
            eEventArgs.Headers = Headers;
            eEventArgs.Cancel = Cancel;
            try
            {
                this.OnEBeforeNavigate2(eEventArgs);
            }
            catch (Exception exc)
            {
                log.send(Log.LogLevel.ERROR, "BeforeNavigate2EventHandler Exception: " + exc.ToString());
            }
            // Copying every field back lets a script rewrite the navigation or set Cancel to true
            // to stop it. Whatever a failing script had already set still takes effect.
            URL = eEventArgs.URL;
            Flags = eEventArgs.Flags;
            TargetFrameName = eEventArgs.TargetFrameName;
            PostData = eEventArgs.PostData;
            Headers = eEventArgs.Headers;
            Cancel = eEventArgs.Cancel;
        }

        private void DocumentCompleteEventHandler(object pDisp, ref object URL)
        {
            if (ssoDisabled == true) return;

            EDocumentCompleteEventArgs eEventArgs = new EDocumentCompleteEventArgs();
            eEventArgs.pDisp = pDisp;
            eEventArgs.URL = URL;
            try
            {
                this.OnEDocumentComplete(eEventArgs);
            }
            catch (Exception exc)
            {
                log.send(Log.LogLevel.ERROR, "DocumentCompleteEventHandler Exception: " + exc.ToString());
            }
            URL = eEventArgs.URL;
        }

        private void compileScripts()
        {
            // One CompilerParameters instance is reused for every script. MainClass and
            // OutputAssembly are overwritten on each pass of the loop.
            CSharpCodeProvider provider = (CSharpCodeProvider)CodeDomProvider.CreateProvider("CSharp");
            // Build the parameters for source compilation.
            CompilerParameters cp = new CompilerParameters();
            // Add file reference.
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("WPF\\UIAutomationClient.dll");
            cp.ReferencedAssemblies.Add("WPF\\UIAutomationTypes.dll");
            cp.ReferencedAssemblies.Add("RenriLixEvent.dll");

            // Only files matching Script*.cs are compiled, and each one compiles into its own
            // assembly.
            String[] scripts = System.IO.Directory.GetFiles(scriptsPath, "Script*.cs");
            if (scripts.Length == 0)
            {
                log.send("No script sources found!");
                return;
            }
            log.send(String.Format("Compile starting for {0} script(s)", scripts.Length));
            int compiled = 0, errors = 0;
            foreach (String script in scripts)
            {
                // Example: ...\scripts\ScriptFoo.cs gives assemblyName ...\scripts\ScriptFoo and
                // assembly ScriptFoo, so the output is ScriptFoo.dll beside the source.
                String assemblyName = script.Substring(0, script.LastIndexOf("."));
                String assembly = assemblyName.Substring(assemblyName.LastIndexOfAny(@"\/".ToCharArray()) + 1);
                log.send(String.Format("Compiling script: '{0}', Assembly: 'RenriLix.{1}'", script, assembly));
                cp.MainClass = assembly;
                cp.OutputAssembly = assemblyName + ".dll";
                // Deleting first means a script that fails to compile leaves no DLL behind, so
                // loadScriptAssemblies will not load a stale build of it.
                System.IO.File.Delete(cp.OutputAssembly);
                CompilerResults cr = provider.CompileAssemblyFromFile(cp, script);
                // A failed script is counted and its errors are logged, and the loop moves on. One
                // bad script does not stop the others from compiling.
                if (cr.Errors.HasErrors)
                {
                    errors++;
                    foreach (CompilerError ce in cr.Errors)
                    {
                        log.send(Log.LogLevel.ERROR, script + ": " + ce.ToString());
                    }
                }
                else
                {
                    compiled++;
                }
            }
            log.send(String.Format("Compile done, Success: {0}, Errors: {1}", compiled, errors));
        }

        private void loadScriptAssemblies()
        {
            // Picks up every Script*.dll, including DLLs that were never produced by
            // compileScripts in this run.
            String[] scripts = System.IO.Directory.GetFiles(scriptsPath, "Script*.dll");
            if (scripts.Length == 0)
            {
                log.send(Log.LogLevel.ERROR, "No script assemblies found!");
                return;
            }
            log.send("Loading scripts");
            int imported = 0, errors = 0;

            ////////////////////////
            // Set Trusted Codesign Chain
            ////////////////////////
            List<string[]> codeSignChain = new List<string[]>();
            // Each entry lists accepted subject simple names in chain order, starting with the
            // signing certificate. The two entries differ only by the final root name, and
            // VerifyScriptSignature compares them case-insensitively.
            codeSignChain.Add(new string[] { "Solbetec IT Services GmbH", "DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1", "DigiCert Trusted Root G4", "DigiCert Assured ID Root CA" });
            codeSignChain.Add(new string[] { "Solbetec IT Services GmbH", "DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1", "DigiCert Trusted Root G4" });

            foreach (String script in scripts)
            {
                if (script.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
                {
                    try {

                        ////////////////////////
                        // Check for enable SSO
                        ////////////////////////
                        if (this.interOp.getEnableSSO() != 0x0005E260)
                        {
                            // A DLL that fails the check is skipped silently here. It counts
                            // neither as imported nor as an error, and only
                            // VerifyScriptSignature's log line records it.
                            if (!Security.WinTrust.WinTrust.VerifyScriptSignature(script, codeSignChain, this.log))
                            {
                                continue;
                            }
                        }
                        ////////////////////////
                        // Load Assembly Script
                        ////////////////////////

                        String scriptbase = script.Substring(0, script.LastIndexOf("."));
                        // The file name without extension must match a type RenriLix.<name>
                        // deriving from SSOScript. If no such type exists, or the cast fails, the
                        // exception is counted as an error.
                        scriptbase = scriptbase.Substring(scriptbase.LastIndexOfAny(@"\/".ToCharArray()) + 1);
                        SSOScript ssoScript = (SSOScript)AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap(
                            script, "RenriLix." + scriptbase);
                        ssoScript.typeName = scriptbase;

                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(script);
                        ssoScript.fileVersion = fvi.FileVersion;
                        // The script is registered before eventInit runs, so a script whose
                        // eventInit throws stays in ssoScripts and in the menu but is counted as
                        // an error.
                        ssoScripts.Add(ssoScript, ssoScript);
                        ssoScript.eventInit(this, log);

                        log.send(String.Format("Loading '{0}' Success", script));

                        imported++;
                    }
                    catch (Exception e)
                    {
                        errors++;
                        log.send(Log.LogLevel.ERROR, String.Format("Exception while load script assembly '{0}': {1}", script,
                            e.ToString()));
                    }
                }
            }
            log.send(String.Format("Loading done, Success: {0}, Errors: {1}", imported, errors));
        }

        private bool checkIfAlreadyRunning()
        {
            Process[] processes = Process.GetProcessesByName("RenriLix.exe");

            log.send("SessionId: " + Process.GetCurrentProcess().SessionId);
            return false;
        }

        private void displayTrayMenu()
        {
            // The menu is rebuilt from scratch on every call. Each loaded script shows as a plain
            // "typeName / fileVersion" entry with no click action.
            cms.Items.Clear();
            foreach (SSOScript item in ssoScripts.Values)
            {
                cms.Items.Add(item.typeName + " / " + item.fileVersion);
            }
            tsmiSeperator1 = new ToolStripSeparator();
            // The separator and the restart item start hidden. notifyIcon_Click shows them only
            // when Shift is held.
            tsmiSeperator1.Visible = false;
            cms.Items.Add(tsmiSeperator1);

            tsmiLoadScripts = new ToolStripMenuItem();
            tsmiLoadScripts.Text = "Load scripts";
            tsmiLoadScripts.Click += new EventHandler(trayMenuLoadScripts_Click);
            cms.Items.Add(tsmiLoadScripts);
            // The item is still created when hidden, so the tsmiLoadScripts field is never null
            // after the first build.
            if (scriptsLoaded == true)
            {
                tsmiLoadScripts.Visible = false;
            }

            tsmiRestartWithoutLoadingScripts = new ToolStripMenuItem();
            tsmiRestartWithoutLoadingScripts.Text = "Restart without loading scripts";
            tsmiRestartWithoutLoadingScripts.Click += new EventHandler(trayMenuRestartWithoutLoadingScripts_Click);
            tsmiRestartWithoutLoadingScripts.Visible = false;
            cms.Items.Add(tsmiRestartWithoutLoadingScripts);
            
            cms.Items.Add(new ToolStripSeparator());
            tsmiDisable = new ToolStripMenuItem();
            tsmiDisable.Checked = ssoDisabled;
            tsmiDisable.Text = "Disable Single SignOn";
            tsmiDisable.Click += new EventHandler(trayMenuDisable_Click);
            cms.Items.Add(tsmiDisable);
            cms.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            tsmi.Text = "Restart";
            tsmi.Click += new EventHandler(trayMenuRestart_Click);
            cms.Items.Add(tsmi);
            tsmi = new ToolStripMenuItem();
            tsmi.Text = "Exit";
            tsmi.Click += new EventHandler(trayMenuExit_Click);
            cms.Items.Add(tsmi);
        }

        private void displayTray()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.MouseDown += new MouseEventHandler(notifyIcon_Click);
            if (ssoDisabled == false)
            {
                notifyIcon.Icon = (Icon)RenriLixResource.ResourceManager.GetObject("IconTrayEnabled");
            }
            else
            {
                notifyIcon.Icon = (Icon)RenriLixResource.ResourceManager.GetObject("IconTrayDisabled");
            }
            notifyIcon.Text = "Solbetec Single SignOn";
            notifyIcon.Visible = true;
            // The menu is attached before displayTrayMenu fills it. Later rebuilds change the same
            // cms instance, so no reattachment is needed.
            notifyIcon.ContextMenuStrip = cms;

            displayTrayMenu();
        }

        private void notifyIcon_Click(object sender, MouseEventArgs e)
        {
            // Runs on MouseDown, before the context menu opens, so holding Shift while clicking
            // reveals the hidden restart option for that opening.
            if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed == true)
            {
                tsmiSeperator1.Visible = true;
                tsmiRestartWithoutLoadingScripts.Visible = true;
            }
            else
            {
                tsmiSeperator1.Visible = false;
                tsmiRestartWithoutLoadingScripts.Visible = false;
            }

            using (Bitmap bm = new Bitmap(100, 100))
            {
                cms.DrawToBitmap(bm, new Rectangle(0, 0, 100, 100));
            }
        }

        private void trayMenuRestartWithoutLoadingScripts_Click(object sender, EventArgs e)
        {
            String processFileName = Process.GetCurrentProcess().MainModule.FileName;
            // let's create a new process
            Process newInstance = new Process();
            // let's configure the new process, passing exe's name (grabbed in the previous step)
            newInstance.StartInfo = new ProcessStartInfo(processFileName, "--dontLoadScriptsOnStartup");
            // The new process gets the bin directory that run set as current directory.
            newInstance.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            // let's start the new process
            newInstance.Start();
            // now we don't need current instance of the application running in memory so let's dispose of it using .kill method that releases the memory

            notifyIcon.Visible = false;
            Process.GetCurrentProcess().Kill();
        }

        private void trayMenuLoadScripts_Click(object sender, EventArgs e)
        {
            // A second click after a successful load only rebuilds the menu.
            if (scriptsLoaded == false)
            {
                try
                {
                    compileScripts();
                }
                catch (Exception exc)
                {
                    log.send(Log.LogLevel.ERROR, "compileScripts failed with Exception: " + exc.ToString());
                }
                try
                {
                    loadScriptAssemblies();
                }
                catch (Exception exc)
                {
                    log.send("loadScriptAssemblies failed with Exception: " + exc.ToString());
                    // Returning leaves scriptsLoaded false and the menu unchanged, so the user can
                    // try loading again.
                    return;
                }
                this.scriptsLoaded = true;
                tsmiLoadScripts.Visible = false;
            }
            // Rebuilding adds entries for the newly loaded scripts.
            displayTrayMenu();
        }

        private void trayMenuExit_Click(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            Process.GetCurrentProcess().Kill();
        }

        private void trayMenuRestart_Click(object sender, EventArgs e)
        {
            String processFileName = Process.GetCurrentProcess().MainModule.FileName;
            // let's create a new process
            Process newInstance = new Process();
            // let's configure the new process, passing exe's name (grabbed in the previous step)
            newInstance.StartInfo = new ProcessStartInfo(processFileName);
            newInstance.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            // let's start the new process
            newInstance.Start();
            // now we don't need current instance of the application running in memory so let's dispose of it using .kill method that releases the memory
            
            notifyIcon.Visible = false;
            Process.GetCurrentProcess().Kill();
        }

        private void trayMenuDisable_Click(object sender, EventArgs e)
        {
            // The flag takes effect for the next browser event or polling pass. Nothing already
            // hooked is removed.
            if (ssoDisabled == false)
            {
                ssoDisabled = true;
                notifyIcon.Icon = (Icon)RenriLixResource.ResourceManager.GetObject("IconTrayDisabled");
            }
            else
            {
                ssoDisabled = false;
                notifyIcon.Icon = (Icon)RenriLixResource.ResourceManager.GetObject("IconTrayEnabled");
            }
            tsmiDisable.Checked = ssoDisabled;
        }

        private void parseCMDArguments(string[] args)
        {
            bool showHelp = false;
            // Switches apply in order, so in "--startDisabled --startEnabled" the later one wins.
            // Unknown arguments and options are ignored.
            foreach (string arg in args)
            {
                try
                {
                    if (arg == "/?" || arg == "-?")
                    {
                        showHelp = true;
                        continue;
                    }

                    if (arg.StartsWith("--"))
                    {
                        String option = arg.Substring(2);
                        if (option == "help")
                        {
                            showHelp = true;
                        }
                        else if (option == "startDisabled")
                        {
                            ssoDisabled = true;
                        }
                        else if (option == "startEnabled")
                        {
                            ssoDisabled = false;
                        }
                        else if (option == "dontLoadScriptsOnStartup")
                        {
                            loadScriptsOnStartup = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        [STAThread]
        private static void Main(String[] args)
        {
            String exc = "";
            // The Local\ prefix scopes the mutex name to the current logon session, so each
            // session can run one instance. The mutex is held while Main blocks inside the
            // constructor, which means for the life of the app.
            Mutex mtxAppMustRunSingleInstance = new Mutex(true, @"Local\" + "SOS2016RenriLix", out bool isNewInstance);
            try
            {
                if (!isNewInstance)
                {
                    // It is already running
                    MessageBox.Show("An instance of Solbetec Managed Single SignOn is already running on this session!");
                    return;
                } else
                {
                    // Only exceptions that escape the constructor reach this loop, meaning those
                    // from creating or first writing the log, since run's own exceptions are
                    // caught there. There are at most 20 attempts, 500 ms apart.
                    for (int i = 0; i < 20; i++)
                    {
                        try
                        {
                            new RenriLix(args);
                            // The constructor returns only after the message loop in run ends or
                            // run exits early, so returning here ends the process.
                            return;
                        }
                        catch (Exception e)
                        {
                            // Messages containing this text wait an extra 5 s, so such an attempt
                            // costs 5.5 s in total.
                            if (e.Message.Contains("8007000"))
                            {
                                Thread.Sleep(5000);
                            }
                            exc = e.Message;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
            finally
            {
                 mtxAppMustRunSingleInstance?.Dispose();
            }
            
            // Reached only after all 20 attempts failed. The message shows the last attempt's
            // exception.
            MessageBox.Show("Exception occoured while starting RenriLix: " + exc);
        }

        public RenriLix(String[] args)
        {
           // rootPath is still empty here, so the log path is resolved relative to the starting
           // working directory.
           log = new Log(rootPath + "..\\log\\renrilix.log");
           log.send("--- RenriLix starting [Version: {0}] ---", System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString());
           try
           {
                run(args);
           }
           catch (Exception e)
           {
                log.send(e.ToString());
           }
           log.send("--- RenriLix exiting ---");
        }

        private void run(String[] args)
        {
            // Switches are parsed first so that startDisabled and dontLoadScriptsOnStartup are set
            // before the tray or scripts are built.
            parseCMDArguments(args);

            interOp = new RenriLixInterOp(log);
            log.DebugLevel = interOp.getDebugLevel();
            this.logonMode = interOp.getLogonMode();
            // Build paths
            rootPath = interOp.getRootPath();
            // "N/A" and an empty string are treated as separate failures. Either one ends run
            // before any tray icon or thread exists.
            if (rootPath == "N/A")
            {
                log.send(Log.LogLevel.ERROR, "No matching Logon Client installation found!");
                return;
            }
            if (rootPath.Length == 0)
            {
                log.send(Log.LogLevel.ERROR, "MSSORootPath is not set!");
                return;
            }
            // Example: a root of R becomes R\, giving R\bin, R\log and R\scripts.
            if (rootPath.EndsWith("\\") == false) rootPath += "\\";
            binPath = rootPath + "bin";
            logPath = rootPath + "log";
            scriptsPath = rootPath + "scripts";
            // We need to set current directory for cs scripts
            Environment.CurrentDirectory = binPath;

            credentials = interOp.getCredentials();
            log.send("Credentials found: " + credentials.Count.ToString());
            // A compile failure is only logged, and loading still proceeds with whatever DLLs
            // exist. A loading exception aborts startup with no tray.
            if (loadScriptsOnStartup == true)
            {
                try
                {
                    compileScripts();
                }
                catch (Exception exc)
                {
                    log.send(Log.LogLevel.ERROR, "compileScripts failed with Exception: " + exc.ToString());
                }
                try
                {
                    loadScriptAssemblies();
                }
                catch (Exception exc)
                {
                    log.send("loadScriptAssemblies failed with Exception: " + exc.ToString());
                    return;
                }
                this.scriptsLoaded = true;
            }
            displayTray();
            // This is a foreground thread with an endless loop, so the process keeps running until
            // Exit or Restart kills it.
            windowEventsThread = new Thread(new ThreadStart(windowEventsThreadProc));
            windowEventsThread.Start();

            // Runs the message loop for the tray icon and menu on this STA thread. It has no form,
            // so it returns only if Application.Exit is called.
            Application.Run();
        }

        private void windowEventsThreadProc()
        {
            // Each pass first hooks newly opened windows, then raises the window event when SSO is
            // enabled and EWindowUsed reports true. It then sleeps for windowEventInterval.
            while (true)
            {
                try
                {
                    hookIEWindows();
                    if (ssoDisabled == false && this.EWindowUsed() == true)
                    {
                        EWindowEventArgs eEventArgs = new EWindowEventArgs();
                        this.OnEWindow(eEventArgs);
                    }
                }
                catch (Exception exc)
                {
                    log.send(Log.LogLevel.ERROR, "WindowEventHandler Exception: " + exc.ToString());
                }
                Thread.Sleep(windowEventInterval);
            }
        }

        /// <summary>
        /// Hooks the browser events of each Internet Explorer window once.
        /// </summary>
        private void hookIEWindows()
        {
            foreach (SHDocVw.InternetExplorer ie in new SHDocVw.ShellWindows())
            {
                // Entries are never removed, so each handle is hooked at most once for the life of
                // the process.
                if (!ieWindows.ContainsKey(ie.HWND))
                {
                    ie.BeforeNavigate2 += new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(BeforeNavigate2EventHandler);
                    ie.NavigateComplete2 += new SHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(NavigateComplete2EventHandler);
                    ie.DocumentComplete += new SHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(DocumentCompleteEventHandler);
                    ieWindows.Add(ie.HWND, ie);
                }
            }
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

}
