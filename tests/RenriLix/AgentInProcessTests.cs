/*
 * Runs one agent inside the test process and observes it through a probe script and through
 * reflection on its private fields. AgentFixture sets up the root, starts the agent on its own
 * thread, and finds the instance from the handler it attached to window 1. It then records the
 * starting menu, disable state and log before any test changes them. The tests load scripts,
 * toggle disabling from the tray menu, navigate the window, and compare the events the probe
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RenriLix;
using SHDocVw;
using Xunit;

namespace Tests.RenriLix
{
    /// <summary>
    /// One agent in this process, started with --startDisabled --dontLoadScriptsOnStartup on a root
    /// with a probe script. Its handlers on the stand-in browser's window lead to the instance.
    /// </summary>
    public class AgentFixture
    {
        /// <summary>
        /// The probe stores its event list in AppDomain data, so the tests can read it without a
        /// reference to the compiled script. It cancels URLs that contain "cancel" and rewrites
        /// those that contain "rewrite".
        /// </summary>
        public const string Probe = @"using System; using System.Collections.Generic;
namespace RenriLix {
    public class ScriptProbe : SSOScript {
        public override void eventInit(IRenriLix agent, Log log) {
            List<string> events = new List<string>();
            AppDomain.CurrentDomain.SetData(""probe"", events);
            agent.EBeforeNavigate2 += (s, e) => {
                lock (events) events.Add(""Before "" + e.URL);
                if (e.URL.ToString().Contains(""cancel"")) e.Cancel = true;
                if (e.URL.ToString().Contains(""rewrite"")) e.URL = ""http://rewritten.example/"";
            };
            agent.ENavigateComplete2 += (s, e) => { lock (events) events.Add(""Complete "" + e.e); };
            agent.EDocumentComplete += (s, e) => { lock (events) events.Add(""Document "" + e.URL); };
        }
    }
}";
        public readonly AgentRoot Root = new AgentRoot();
        public IRenriLix Agent;
        /// <summary>
        /// Captured once in the constructor, because the fixture is shared and tests may change the
        /// menu, disable state and log in any order.
        /// </summary>
        public readonly string[] InitialMenu;
        public readonly bool InitiallyDisabled;
        public readonly string InitialLog;

        public AgentFixture()
        {
            Root.Script("ScriptProbe.cs", Probe);
            Root.Window(1, "http://first.example/");
            Root.Settings(true, 0x0005E260);
            Environment.SetEnvironmentVariable("SHDOCVW_STANDIN_WINDOWS", Root.Windows);
            Environment.CurrentDirectory = Root.Bin;
            // The thread is STA, as Windows Forms and the COM browser objects require, and is a
            // background thread so it doesn't keep the process alive.
            Thread thread = new Thread(() => new global::RenriLix.RenriLix(new[] { "--startDisabled", "--dontLoadScriptsOnStartup" }));
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            FieldInfo handlers = typeof(InternetExplorer).GetField("BeforeNavigate2", BindingFlags.NonPublic | BindingFlags.Instance);
            // Waits until window 1 exists and its private BeforeNavigate2 delegate targets an
            // IRenriLix. That target is the agent instance.
            AgentRoot.WaitFor(() => (Agent = Window(1) == null ? null : ((Delegate)handlers.GetValue(Window(1)))?.Target as IRenriLix) != null);
            // The agent's window-event thread must not keep the process alive either.
            Field<Thread>("windowEventsThread").IsBackground = true;
            // A short interval lets the EWindow test see several events within its waits.
            Agent.windowEventInterval = 50;
            InitialMenu = Menu();
            InitiallyDisabled = Field<ToolStripMenuItem>("tsmiDisable").Checked;
            InitialLog = Root.Log();
        }

        public static InternetExplorer Window(int hwnd)
        {
            return new ShellWindows().Cast<InternetExplorer>().FirstOrDefault(ie => ie.HWND == hwnd);
        }

        public T Field<T>(string name)
        {
            // Reads a private instance field of the agent by name. A wrong name fails with a
            // NullReferenceException.
            return (T)typeof(global::RenriLix.RenriLix).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Agent);
        }

        public string[] Menu()
        {
            // Only Available items count, and separators appear as empty strings.
            return Field<ContextMenuStrip>("cms").Items.Cast<ToolStripItem>().Where(item => item.Available).Select(item => item.Text).ToArray();
        }

        public List<string> Events()
        {
            return (List<string>)AppDomain.CurrentDomain.GetData("probe");
        }

        public void LoadScripts()
        {
            // The probe's list appears only after eventInit has run, so scripts are loaded at most
            // once however many tests call this.
            if (Events() == null)
            {
                Field<ToolStripMenuItem>("tsmiLoadScripts").PerformClick();
            }
        }

        public void SetDisabled(bool disabled)
        {
            // Clicking toggles the item, so it is clicked only when the state differs.
            if (Field<ToolStripMenuItem>("tsmiDisable").Checked != disabled)
            {
                Field<ToolStripMenuItem>("tsmiDisable").PerformClick();
            }
        }

        /// <summary>
        /// The events the probe got for one navigation of the stand-in browser's window.
        /// </summary>
        public List<string> Navigate(string url)
        {
            lock (Events())
            {
                // Locked because the probe adds to the list from the agent's threads.
                Events().Clear();
            }
            Root.Window(1, url);
            AgentRoot.WaitFor(() =>
            {
                lock (Events())
                {
                    if (Events().Contains("Before " + url))
                    {
                        return true;
                    }
                }
                // While disabled no Before event arrives, so reaching the URL also ends the wait.
                return Window(1).LocationURL == url;
            });
            // Gives the later Complete and Document events time to arrive.
            Thread.Sleep(200);
            lock (Events())
            {
                return Events().ToList();
            }
        }
    }

    /// <summary>
    /// Tests in the same collection never run in parallel with each other.
    /// </summary>
    [Collection("ProductKey")]
    public class AgentInProcessTests : IClassFixture<AgentFixture>
    {
        readonly AgentFixture fixture;

        public AgentInProcessTests(AgentFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SwitchesStartItDisabledAndWithoutScripts()
        {
            Assert.True(fixture.InitiallyDisabled);
            Assert.Equal(new[] { "Load scripts", "", "Disable Single SignOn", "", "Restart", "Exit" }, fixture.InitialMenu);
            Assert.DoesNotContain("Compile starting", fixture.InitialLog);
            // Credentials are read at start even though scripts are not loaded.
            Assert.Contains("Credentials found: 1", fixture.InitialLog);
        }

        [Fact]
        public void TrayMenuLoadsScriptsListsThemAndDisableStopsTheEvents()
        {
            fixture.LoadScripts();
            Assert.Equal(new[] { "ScriptProbe / 0.0.0.0", "", "Disable Single SignOn", "", "Restart", "Exit" }, fixture.Menu());

            fixture.SetDisabled(false);
            Assert.Equal(new[] { "Before http://enabled.example/", "Complete http://enabled.example/", "Document http://enabled.example/" },
                fixture.Navigate("http://enabled.example/"));

            NotifyIcon tray = fixture.Field<NotifyIcon>("notifyIcon");
            System.Drawing.Icon enabledIcon = tray.Icon;
            fixture.SetDisabled(true);
            Assert.NotSame(enabledIcon, tray.Icon);
            Assert.True(fixture.Field<ToolStripMenuItem>("tsmiDisable").Checked);
            // While disabled, no script events arrive, but the browser still navigates.
            Assert.Empty(fixture.Navigate("http://disabled.example/"));
            Assert.Equal("http://disabled.example/", AgentFixture.Window(1).LocationURL);
            fixture.SetDisabled(false);
        }

        [Fact]
        public void WhatTheScriptChangesComesBackToTheBrowser()
        {
            fixture.LoadScripts();
            fixture.SetDisabled(false);
            Assert.Equal(new[] { "Before http://rewrite.example/", "Complete http://rewritten.example/", "Document http://rewritten.example/" },
                fixture.Navigate("http://rewrite.example/"));
            // The URL set by the probe replaces the requested one in the browser.
            Assert.Equal("http://rewritten.example/", AgentFixture.Window(1).LocationURL);

            Assert.Equal(new[] { "Before http://cancel.example/" }, fixture.Navigate("http://cancel.example/"));
            // Cancelling leaves the window at the previous URL.
            Assert.Equal("http://rewritten.example/", AgentFixture.Window(1).LocationURL);
        }

        [Fact]
        public void WindowEventIsRaisedOnlyWhileUsedAndEnabled()
        {
            int count = 0;
            EventHandler<EWindowEventArgs> handler = (s, e) => Interlocked.Increment(ref count);
            fixture.SetDisabled(true);
            fixture.Agent.EWindow += handler;
            // Adding a handler marks the event as used, yet nothing is raised while disabled.
            Assert.True(fixture.Agent.EWindowUsed());
            Thread.Sleep(300);
            Assert.Equal(0, count);

            fixture.SetDisabled(false);
            AgentRoot.WaitFor(() => count > 2);
            Assert.True(count > 2);
            fixture.Agent.EWindow -= handler;
            // After the handler is removed, the event counts as unused and the count stops
            // growing. The first sleep lets any raise already in progress finish.
            Assert.False(fixture.Agent.EWindowUsed());
            Thread.Sleep(200);
            int after = count;
            Thread.Sleep(300);
            Assert.Equal(after, count);
        }
    }
}
