using System.Collections.Generic;

namespace RenriLix
{
    /// <summary>
    /// The logon client's settings as the agent reads them.
    /// </summary>
    public abstract class IInterOp
    {
        public enum LogonMode
        {
            Default = 0
        }

        public abstract Log.LogLevel getDebugLevel();

        public abstract LogonMode getLogonMode();

        /// <summary>
        /// "N/A" when no logon client is installed, "" when its root path is not set.
        /// </summary>
        public abstract string getRootPath();

        public abstract Dictionary<string, string> getCredentials();

        public abstract uint getEnableSSO();

        public abstract string VMGetSingleValueVariable(string variableName);
    }
}
