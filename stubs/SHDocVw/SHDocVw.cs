// Stand-in for Internet Explorer's SHDocVw interop assembly (ShellWindows, InternetExplorer and the
// DWebBrowserEvents2 events), with only the members that RenriLix hooks. Internet Explorer is a host
// that these machines lack: the open windows come from the text file named by the environment
// variable SHDOCVW_STANDIN_WINDOWS, a line "<HWND> <URL>" per window. A window that the file shows
// at a new URL navigates there the next time ShellWindows is created: BeforeNavigate2, then, unless
// a handler cancels it, NavigateComplete2 and DocumentComplete with the URL the handlers left.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags,
        ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public class InternetExplorer
    {
        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

        internal string requestedURL = "";

        public int HWND { get; internal set; }

        public string LocationURL { get; internal set; } = "";

        internal void navigate()
        {
            object url = requestedURL, flags = 0, targetFrameName = "", postData = null, headers = "";
            bool cancel = false;
            BeforeNavigate2?.Invoke(this, ref url, ref flags, ref targetFrameName, ref postData, ref headers, ref cancel);
            if (!cancel)
            {
                LocationURL = url.ToString();
                NavigateComplete2?.Invoke(this, ref url);
                DocumentComplete?.Invoke(this, ref url);
            }
        }
    }

    public class ShellWindows : IEnumerable
    {
        private static readonly Dictionary<int, InternetExplorer> windows = new Dictionary<int, InternetExplorer>();
        private readonly List<InternetExplorer> open = new List<InternetExplorer>();

        public ShellWindows()
        {
            lock (windows)
            {
                string file = Environment.GetEnvironmentVariable("SHDOCVW_STANDIN_WINDOWS");
                string[] lines = file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                foreach (string line in lines)
                {
                    string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                    int hwnd;
                    if (parts.Length < 2 || !int.TryParse(parts[0], out hwnd))
                    {
                        continue;
                    }
                    InternetExplorer ie;
                    if (windows.TryGetValue(hwnd, out ie))
                    {
                        // A window seen before navigates when the file names a new URL for it.
                        if (ie.requestedURL != parts[1])
                        {
                            ie.requestedURL = parts[1];
                            ie.navigate();
                        }
                    }
                    else
                    {
                        // A new window navigates the next time, once its handlers are hooked.
                        ie = new InternetExplorer { HWND = hwnd };
                        windows.Add(hwnd, ie);
                    }
                    open.Add(ie);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return open.GetEnumerator();
        }
    }
}
