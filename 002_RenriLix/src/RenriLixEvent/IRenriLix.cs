using System;
using System.Collections.Generic;

namespace RenriLix
{
    /// <summary>
    /// What a script sees of the agent: the browser and window events it can subscribe to in
    /// SSOScript.eventInit, and the logon client's data.
    /// </summary>
    public abstract class IRenriLix
    {
        public event EventHandler<ENavigateComplete2EventArgs> ENavigateComplete2;
        public event EventHandler<EBeforeNavigate2EventArgs> EBeforeNavigate2;
        public event EventHandler<EDocumentCompleteEventArgs> EDocumentComplete;
        public event EventHandler<EWindowEventArgs> EWindow;

        /// <summary>
        /// Pause of the window-events thread between two EWindow events, in ms.
        /// </summary>
        public int windowEventInterval = 1000;

        /// <summary>
        /// Credentials of the logon client, by name.
        /// </summary>
        public Dictionary<string, string> credentials = new Dictionary<string, string>();

        public abstract IInterOp.LogonMode getLogonMode();

        public abstract string VMGetSingleValueVariable(string variableName);

        /// <summary>
        /// True while a script listens to the window event.
        /// </summary>
        public bool EWindowUsed()
        {
            return EWindow != null;
        }

        protected void OnENavigateComplete2(ENavigateComplete2EventArgs e)
        {
            ENavigateComplete2?.Invoke(this, e);
        }

        protected void OnEBeforeNavigate2(EBeforeNavigate2EventArgs e)
        {
            EBeforeNavigate2?.Invoke(this, e);
        }

        protected void OnEDocumentComplete(EDocumentCompleteEventArgs e)
        {
            EDocumentComplete?.Invoke(this, e);
        }

        protected void OnEWindow(EWindowEventArgs e)
        {
            EWindow?.Invoke(this, e);
        }
    }

    public class ENavigateComplete2EventArgs : EventArgs
    {
        public object sender;
        public object e;
    }

    public class EBeforeNavigate2EventArgs : EventArgs
    {
        public object pDisp;
        public object URL;
        public object Flags;
        public object TargetFrameName;
        public object PostData;
        public object Headers;
        public bool Cancel;
    }

    public class EDocumentCompleteEventArgs : EventArgs
    {
        public object pDisp;
        public object URL;
    }

    public class EWindowEventArgs : EventArgs
    {
    }
}
