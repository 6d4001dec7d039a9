/*
 * Reads the agent's settings from the registry through DataProviderRegistry. The constructor reads
 * the product key once, then its Variables and Credentials subkeys, and copies the credentials
 * into a dictionary. The getters later read from the cached nodes, and each falls back to a
 * default when its key couldn't be read.
 */
using System;
using System.Collections.Generic;
using Solbetec.Data;

namespace RenriLix
{
    /// <summary>
    /// Reads the logon client's settings: registry values under its product key (MSSORootPath,
    /// DebugLevel, LogonMode, EnableSSO), the credentials in its subkey Credentials and the
    /// single-value variables in its subkey Variables.
    /// </summary>
    public class RenriLixInterOp : IInterOp
    {
        private const string productKey = "HKLM\\SOFTWARE\\Solbetec\\SignOn Solutions 7.0";
        private Log log;
        private DataNode dnProduct;
        private DataNode dnVariables;
        private Dictionary<string, string> credentials = new Dictionary<string, string>();

        public RenriLixInterOp(Log log)
        {
            this.log = log;
            DataProviderRegistry dp = new DataProviderRegistry();
            // If the product key can't be read, nothing else is read: there are no variables and
            // no credentials, and every getter returns its default.
            dnProduct = readKey(dp, productKey);
            if (dnProduct == null)
            {
                return;
            }
            dnVariables = readKey(dp, productKey + "\\Variables");
            DataNode dnCredentials = readKey(dp, productKey + "\\Credentials");
            if (dnCredentials != null)
            {
                foreach (DataAttribute da in dnCredentials.entries)
                {
                    // Every value is turned into text, and a repeated name keeps the last value.
                    credentials[da.name] = da.value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns null when the key can't be opened.
        /// </summary>
        private DataNode readKey(DataProviderRegistry dp, string key)
        {
            try
            {
                DataNode dn = dp.search(key, DataProvider.SearchScope.Base);
                dn.log = log;
                return dn;
            }
            catch (Exception e)
            {
                // A failure is logged at VERBOSE and reported to the caller as null.
                log.send(Log.LogLevel.VERBOSE, e.Message);
                return null;
            }
        }

        private uint getValue(string name, uint defaultValue)
        {
            // The default covers both an unreadable product key and, through mapData's own
            // default, a missing value.
            uint value = defaultValue;
            if (dnProduct != null)
            {
                dnProduct.mapData(name, ref value, defaultValue);
            }
            return value;
        }

        public override Log.LogLevel getDebugLevel()
        {
            // A stored number is cast as it is, even if no LogLevel has that value.
            return (Log.LogLevel)getValue("DebugLevel", (uint)Log.LogLevel.INFO);
        }

        public override LogonMode getLogonMode()
        {
            return (LogonMode)getValue("LogonMode", (uint)LogonMode.Default);
        }

        public override string getRootPath()
        {
            if (dnProduct == null)
            {
                // "N/A" marks an unreadable product key, while a readable key without MSSORootPath
                // gives "".
                return "N/A";
            }
            string rootPath = "";
            dnProduct.mapData("MSSORootPath", ref rootPath, "");
            return rootPath;
        }

        public override Dictionary<string, string> getCredentials()
        {
            // The dictionary itself is returned, so changes made by one caller are seen by later
            // callers.
            return credentials;
        }

        public override uint getEnableSSO()
        {
            // Returns 0 when EnableSSO is absent or the key is unreadable.
            return getValue("EnableSSO", 0);
        }

        public override string VMGetSingleValueVariable(string variableName)
        {
            string value = "";
            if (dnVariables != null)
            {
                dnVariables.mapData(variableName, ref value, "");
            }
            return value;
        }
    }
}
