using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Globalization;

using Solbetec.Data;
using System.IO;
using RenriLix;

namespace Solbetec
{
    public sealed class LicKey2012
    {
        DataNode dnRoot;
        DataNode dnLicKey;

        DateTime dtCreate;
        ExpirationDateTime dtExpirationDate;
        bool expires;
        ExpirationDateTime dtBuildDate;
        bool buildExpires;
        ExpirationVersion buildVersion;
        bool versionExpires;
        bool activationRequired; //license demands activation?
        bool noValidActivation;
        string activationFailReason;
        bool validProductBuildDate;

        /// <summary>
        /// Each failing step sets these and returns at once, so every field after that point keeps
        /// its default. The report methods then show defaults.
        /// </summary>
        public bool keyParseSuccess = true;
        public string keyParseFailReason = "";

        public int checkretcode;
        public string reason;


        DataProvider dp;
        DateTime productBuildDate;
        string productBuildVersion;
        string modulePrefix = "MODULE_";
        List<string> parsedSeparately = new List<string>(new string[] { "Customer", "CustomerID", "KeyID", "CreationDate", "ExpirationDate", "BuildDate", "BuildVersion" });

        LicKey2012()
        {
        }

        ///<summary>
        ///Function to execute a console application for the activation check. 
        ///The function will return the standard output and the standard error output as strings.
        ///The return is integer which includes the exit code of program.
        ///If an error occured, the function will return an invalid exit code of 3.
        ///</summary>
        public static int execConsoleProcess(string fileName, string args, out string standardOut, out string standardError, Log log = null)
        {
            try {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                
                startInfo.Arguments = args;
                startInfo.FileName = fileName;
                // The working directory is the product's own folder, so relative paths used by the
                // product resolve there.
                startInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = startInfo;
                process.Start();
                
                // Output is read only after the process has exited.
                process.WaitForExit();
                standardOut = process.StandardOutput.ReadToEnd();
                standardError = process.StandardError.ReadToEnd();
                return process.ExitCode;
            }
            catch (Exception) {
                standardOut = "";
                standardError = "";
                // Every failure to start returns 3, which callers cannot tell apart from a product
                // exit code of 3.
                return 3;
            }
            
        }
        
        ///<param name="licKeyType">product key type, it is coming from the product.xml</param>
        ///<param name="productBuildDate"> product build date, it is inside the EXE of the product</param>
        ///<param name="productBuildVersion"> product build version, it is inside the EXE of the product</param>
        public bool supportedBuildVersion(string licKeyType, DateTime productBuildDate, string productBuildVersion) {
            
            //Locally Protection
            //This is the date when the first supported offline floating key was offered for the bootstrapper
            string localReleaseDate = "2018.6.1 17:29:34";
            
            DateTime localReleaseDateTime;
            DateTimeFormatInfo dateTimeFormat;
            dateTimeFormat = new DateTimeFormatInfo();
            dateTimeFormat.DateSeparator = ".";
            dateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            localReleaseDateTime = DateTime.Parse(localReleaseDate, dateTimeFormat);
            
            // The comparison is strict, so equal instants return false.
            if((productBuildDate > localReleaseDateTime)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Construct keyparser class instance
        /// </summary>
        /// <Warning>Will not check date and version dependencies of the key. Just read and parse key data and check connected signature,
        /// so user can display contents to a dialog.
        /// If you construct an instance, then it will check the key validity based on current product build date, version and the servers clock.
        /// </Warning>
        /// <param name="licenceKeyFile">Path of key file</param>
        /// <returns>An instance of LicKey2012 type</returns>
        public LicKey2012(string licenceKeyFile, string licKeyType, DateTime productBuildDate, string productBuildVersion, 
            string productfile, string sActivationKey) 
        {
            //Parsing the License Key File in its XML Structure
            try {

                dp = new DataProviderTextFile(licenceKeyFile.Trim('"'));
                dnRoot = dp.search("", DataProvider.SearchScope.SubTree);
                dnLicKey = dnRoot.childs[licKeyType];

                DataAttribute dnKeyV = dnLicKey.getEntryByName("KeyVersion");
                DataAttribute dnActRequired = dnLicKey.getEntryByName("Activation");

                // Only KeyVersion 2 or 4 is accepted. Version 4 needs activation only when
                // Activation is exactly "1".
                activationRequired = false;
                if (dnKeyV.value.Equals("2")) {
                    //previous key version, no activation check required
                    activationRequired = false;
                }
                else if (dnKeyV.value.Equals("4")) {
                    //this is activation file
                    //if the license file has an Activation parameter in it, we have to check it
                    if (dnActRequired != null && dnActRequired.value.Equals("1")) {
                        activationRequired = true;
                    }
                    
                }
                else {
                    //signs of invalid license files
                    keyParseSuccess = false;
                    keyParseFailReason = "Couldn't parse the Key Version - not a valid License Key!";
                    return;
                }
            }
            catch (Exception ex) {
                keyParseSuccess = false;
                keyParseFailReason = "Couldn't parse licence key (1): " + ex.Message;
                return;
            }

            //Checking if the build date and the build version of the product file
            //is equal or greater than the first time the offline floating key was released to the LLV

            if (!supportedBuildVersion(licKeyType, productBuildDate, productBuildVersion)) {
                
                keyParseSuccess = false;
                keyParseFailReason = "the product binary is not maching with the management cosole!  " + productfile;
                return;
            }
            //In this try-Loop the API function is beoing called.
            //The return code is then evaluated for judging the token API signature.
            //errString is the error comment of the function.
            try {
                StringBuilder sb = new StringBuilder(100);
                noValidActivation = false;
                String errString;

                //Calling the api function for signature test
                int retcode = checkkey2(licKeyType, sActivationKey, licenceKeyFile, productfile, out errString);
                // reason and checkretcode keep the product's answer for getLicKeyInfoText3.
                reason = errString;
                checkretcode = retcode;
                if (retcode != (int)0) {
                    // Product codes from 11 to 19 do not fail the parse. Only 16 to 19, with an
                    // activation key other than "test", mark the activation as invalid. Codes 11
                    // to 15 pass silently, and 15 is shown on its own by getLicKeyInfoText3.
                    if (retcode > 10 && retcode < 20) {
                        //Dirty trick to ensure, that the activation check is not in the licensefile for test purpose
                        //All Values greater than 15 and smaller than 20 are invalid in case 
                        //the product exe will be started
                        if (!sActivationKey.Equals("test") && retcode > 15 && retcode < 20) {
                            noValidActivation = true;
                            activationFailReason = errString;
                        }
                    }
                    else {
                        keyParseSuccess = false;
                        keyParseFailReason = errString;
                        return;
                    }
                }
            }
            catch (Exception ex) {
                keyParseSuccess = false;
                keyParseFailReason = "Couldn't parse licence key (2): " + ex.Message;
                return;
            }

            // Check expiration
            DataAttribute dnCreate = dnLicKey.getEntryByName("CreationDate");
            try {
                // CreationDate has no fallback. Any parse error rejects the key.
                dtCreate = getDateTimeFromString(dnCreate.value.ToString());
            } catch {
                keyParseSuccess = false;
                keyParseFailReason = "Couldn't parse CreationDate: " + dnCreate.value.ToString();
                return;
            }

            try {
                DataAttribute dnExpire = dnLicKey.getEntryByName("ExpirationDate");
                if (!ExpirationDateTime.tryParseExpirationDateTime(dnExpire.value.ToString(), out dtExpirationDate)) {
                    keyParseSuccess = false;
                    keyParseFailReason = "Couldn't parse ExpirationDate: " + dnExpire.value.ToString();
                    return;
                }

                // Year 9999 marks a key that never expires.
                if (dtExpirationDate.dateTime.Year == 9999)
                    expires = false;
                else
                    expires = true;
            }
            catch {
                // An absent or unreadable entry lands here and the key counts as unlimited. A
                // present value that cannot be parsed rejects the key above.
                expires = false;
            }

            try {
                DataAttribute dnBuildDate = dnLicKey.getEntryByName("BuildDate");
                if (!ExpirationDateTime.tryParseExpirationDateTime(dnBuildDate.value.ToString(), out dtBuildDate)) {
                    keyParseSuccess = false;
                    keyParseFailReason = "Couldn't parse BuildDate: " + dnBuildDate.value.ToString();
                    return;
                }
                buildExpires = true;
            } catch {
                buildExpires = false;
            }

            try {
                DataAttribute dnBuildVersion = dnLicKey.getEntryByName("BuildVersion");
                if (!ExpirationVersion.tryParseExpirationVersion(dnBuildVersion.value.ToString(), out buildVersion)) {
                    keyParseSuccess = false;
                    keyParseFailReason = "Couldn't parse BuildVersion: " + dnBuildVersion.value.ToString();
                    return;
                }
                versionExpires = true;
            } catch {
                versionExpires = false;
            }

            this.productBuildDate = productBuildDate;
            this.productBuildVersion = productBuildVersion;

            return;
        }

        /// <summary>
        /// Unlike the constructor, the path is used as given, and every failure throws.
        /// </summary>
        public static DateTime getKeyExpire(string licenceKeyFile, string licKeyType)
        {
            ExpirationDateTime dtExpirationDate;
            DataProvider dp = new DataProviderTextFile(licenceKeyFile);
            DataNode dnRoot = dp.search("", DataProvider.SearchScope.SubTree);
            DataNode dnLicKey = dnRoot.childs[licKeyType];
            DataAttribute dnExpire = dnLicKey.getEntryByName("ExpirationDate");
            if (!ExpirationDateTime.tryParseExpirationDateTime(dnExpire.value.ToString(), out dtExpirationDate))
                throw new Exception("ParseExpirationDateTime failed!");

            return dtExpirationDate.dateTime;
        }

        /// <summary>
        /// The expected form is "dd.MM.yyyy HH:mm:ss", or the date alone. For example "24.07.2013
        /// 08:05:00" gives 2013-07-24 08:05:00.
        /// </summary>
        private DateTime getDateTimeFromString(string dateTimeString) {
            string[] parts = dateTimeString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1) {
                DateTime date = getDateFromString(parts[0]);
                DateTime time = getTimeFromString(parts[1]); 
                return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
            } else {
                return getDateFromString(parts[0]);
            }
        }

        private DateTime getTimeFromString(string timeString) {
            string[] parts = timeString.Split(':');
            int[] values = new int[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
                values[i] = Int32.Parse(parts[i]);
            // Only the hour, minute and second of this value are used. Fewer than three time parts
            // throws.
            return new DateTime(1981, 7, 24, values[0], values[1], values[2]);
        }

        private DateTime getDateFromString(string dateString) {
            string[] parts = dateString.Split('.');
            int[] values = new int[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
                values[i] = Int32.Parse(parts[i]);
            // The parts are in day.month.year order. Fewer than three parts throws.
            return new DateTime(values[2], values[1], values[0]);
        }

        private static string DateString(DateTime dt) {
            return String.Format("{0:yyyy-MM-dd}", dt);
        }

        /// <summary>
        /// Is licence a demo version?
        /// </summary>
        /// <returns>True if demo version</returns>
        public bool isDemoKey()
        {
            try
            {
                return (dnLicKey.getEntryByName("DemoVersion").value.ToString() == "1");
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Get License ID
        /// </summary>
        /// <returns>KeyID</returns>
        public uint getKeyID()
        {
            try
            {
                uint keyID;
                // A missing entry and an unparsable value both give 0.
                uint.TryParse(dnLicKey.getEntryByName("KeyID").value.ToString(), out keyID);
                return keyID;
            }
            catch { }
            return 0;
        }

		/// <summary>
        /// Get Activation
        /// </summary>
        /// <returns>Activation 0 or 1</returns>
        public uint getActivation()
        {
            try
            {
                uint actKey;
                uint.TryParse(dnLicKey.getEntryByName("Activation").value.ToString(), out actKey);
                return actKey;
            }
            catch { }
            return 0;
        }

		/// <summary>
        /// Returns the version of the Key
        /// </summary>
        /// <returns>Key Version (2 or 4)</returns>
        public uint getKeyVersionn()
        {
            try
            {
                uint verKey;
                uint.TryParse(dnLicKey.getEntryByName("KeyVersion").value.ToString(), out verKey);
                return verKey;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Get license Checksum
        /// </summary>
        /// <returns>Hash value of the licence key</returns>
        public string getLicKeyHash()
        {
            // This throws if the HASH section or its "h" entry is missing. From checkkey2 that
            // reaches the constructor's second catch.
            return dnRoot.childs["HASH"].getEntryByName("h").value.ToString();
        }

        /// <summary>
        /// Construct formatted report about the key
        /// </summary>
        /// <returns>General infos about the key</returns>
        public string getLicKeyInfoText1()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("==========================================");
            sb.AppendLine("KEY Granted: " + DateString(dtCreate));
            
            try {
                var keyID = dnLicKey.getEntryByName("KeyID").value;
                if (keyID != null) { 
                    sb.AppendLine("KEY ID: " + keyID);
                }
            }
            catch { }

            try {
                var customerID = dnLicKey.getEntryByName("CustomerID").value;
                if (customerID != null) { 
                    sb.AppendLine("Customer ID: " + customerID);
                }
            }
            catch { }

            sb.AppendLine();

            // Customer is required here, while KeyID and CustomerID above are optional.
            // Multi-valued entries arrive as string arrays, one line each.
            var entry = dnLicKey.getEntryByName("Customer").value;
            if (entry is string[])
                sb.AppendLine(String.Join(Environment.NewLine, (string[])entry));
            else
                sb.AppendLine(entry.ToString());

            sb.AppendLine("==========================================");
            if (expires) {
                // Expiry is measured against the local clock.
                bool isExpired = !dtExpirationDate.withinValidPeriod(DateTime.Now);
                sb.AppendLine("Key expiration: " + DateString(dtExpirationDate.dateTime) + (isExpired ? " EXPIRED!" : ""));
            } else {
                sb.AppendLine("Key expiration: <UNLIMITED>");
            }
            if (noValidActivation) {
                sb.AppendLine("Key Activation: " + activationFailReason);
            }

            if (buildExpires) {
                sb.AppendLine("BuildDate: " + dtBuildDate.ToString());
            }

            if (versionExpires) {
                sb.AppendLine("BuildVersion: " + buildVersion.validVersion);
            }
            
            sb.AppendLine("==========================================");

            return sb.ToString();
        }

        /// <summary>
        /// isolate the SignOn modules
        /// </summary>
        public string getModulesText()
        {
            StringBuilder sb = new StringBuilder();
            // The prefix is stripped for display, so "MODULE_X" is listed as "X".
            foreach (DataAttribute datAttr in dnLicKey.getEntriesStartingWithName(modulePrefix)) {
                string mName = datAttr.name.Substring(modulePrefix.Length);
                if (datAttr.value is string[]) {
                    foreach (string val in (string[])datAttr.value) {
                        sb.AppendLine(mName + "=" + val);
                    }
                } else {
                    sb.AppendLine(mName + "=" + datAttr.value.ToString());
                }
            }
            return sb.ToString();
        }

        public string getLicKeyInfoText2()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("==========================================");
            foreach (DataAttribute datAttr in dnLicKey.entries)
            {
                // Lists only entries not shown elsewhere: module entries follow after the divider,
                // the separately parsed names appear in getLicKeyInfoText1, and OS is left out.
                if (!datAttr.name.StartsWith(modulePrefix) && !datAttr.name.Equals("Customer") && !parsedSeparately.Contains(datAttr.name) && !datAttr.name.Equals("OS")) {
                    if (datAttr.value is string[]) {
                        foreach (string val in (string[])datAttr.value) {
                            sb.AppendLine(datAttr.name + "=" + val);
                        }
                    } else {
                        sb.AppendLine(datAttr.name + "=" + datAttr.value.ToString());
                    }
                }
            }
            sb.AppendLine("------------------------------------------");
            sb.AppendLine(getModulesText());
            sb.AppendLine("==========================================");

            return sb.ToString();
        }      

        /// <summary>
        /// Construct report about the license key
        /// </summary>
        public string getLicKeyInfoText3(out bool expired, out bool updatesExpired, out bool versionInvalid, out bool activationFails)
        //returns key info status line
        {
            string str = "";
            // Code 15 from checkkey2 replaces the whole status line with the product's reason
            // text, and all four flags are reported false.
            if (checkretcode == 15) {
                str = reason;
                expired = false;
                versionInvalid = false;
                updatesExpired = false;
                activationFails = false;
                return str;
            } 
            else {
                if (expires) {
                    expired = !dtExpirationDate.withinValidPeriod(DateTime.Now);
                    str = DateString(dtExpirationDate.dateTime) + (expired ? " EXPIRED!" : "");
                } else {
                    expired = false;
                    str = "Key: <UNLIMITED>";
                }
                // Each later check overwrites str, so the line shows the activation failure first,
                // then the version, then the build date, and the expiry text only if none of these
                // apply. All flags are still set independently.
                if (buildExpires) {
                    updatesExpired = !dtBuildDate.withinValidPeriod(productBuildDate);
                    if (updatesExpired) {
                        str = "Invalid build date. Allowed build dates: " + dtBuildDate.ToString();
                    }
                } else {
                    updatesExpired = false;
                }
                if (versionExpires) {
                    // A productBuildVersion without exactly four numeric parts throws from here to
                    // the caller.
                    versionInvalid = !buildVersion.withinValidPeriod(productBuildVersion);
                    if (versionInvalid) {
                        str = "Invalid build version. Allowed build versions: " + buildVersion.validVersion;
                    }
                } else {
                    versionInvalid = false;
                }
                if (noValidActivation) {
                    str = activationFailReason + " Refresh the activation by reloading!";
                }
                activationFails = noValidActivation;
                return str;
            }
        }

        /// <summary>
        /// Class for ExpirationDate parsing and checking
        /// </summary>
        private class ExpirationDateTime
        {
            public enum validityComparator { equal, greaterOrEqual, lesserOrEqual };
            public validityComparator comparator;
            public DateTime dateTime;
            public String expirationDateTime;

            public static bool tryParseExpirationDateTime(string expirationDateTime, out ExpirationDateTime result)
            {
                try {
                    result = new ExpirationDateTime(expirationDateTime);
                    return true;
                }
                catch {
                    result = null;
                    return false;
                }
            }

            public ExpirationDateTime(string expirationDateTime)
            {
                // "=" is tested first, which is possible because ">=" and "<=" do not start with
                // "=".
                if (expirationDateTime.StartsWith("=")) {
                    comparator = validityComparator.equal;
                    expirationDateTime = expirationDateTime.Substring(1);
                } else if (expirationDateTime.StartsWith(">=")) {
                    comparator = validityComparator.greaterOrEqual;
                    expirationDateTime = expirationDateTime.Substring(2);
                } else if (expirationDateTime.StartsWith("<=")) {
                    comparator = validityComparator.lesserOrEqual;
                    expirationDateTime = expirationDateTime.Substring(2);
                } else {
                    comparator = validityComparator.lesserOrEqual;
                }
                DateTimeFormatInfo dateTimeFormat;
                dateTimeFormat = new DateTimeFormatInfo();
                dateTimeFormat.DateSeparator = ".";
                dateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
                this.dateTime = DateTime.Parse(expirationDateTime, dateTimeFormat);
                // The prefix is stored stripped, and ToString adds it back.
                this.expirationDateTime = expirationDateTime;
            }

            public bool withinValidPeriod(DateTime check)
            {
                switch (comparator) {
                    case validityComparator.equal:
                        // Equality is exact to the tick, so the time of day must match too.
                        return check == dateTime;
                    case validityComparator.greaterOrEqual:
                        return check >= dateTime;
                    case validityComparator.lesserOrEqual:
                        return check <= dateTime;
                    default:
                        return false;
                }
            }

            public override string ToString()
            {
                switch (comparator) {
                    case validityComparator.equal:
                        return "=" + expirationDateTime;
                    case validityComparator.greaterOrEqual:
                        return ">=" + expirationDateTime;
                    case validityComparator.lesserOrEqual:
                        return "<=" + expirationDateTime;
                    default:
                        return expirationDateTime;
                }
            }
        }

        /// <summary>
        /// Class for BuildVersion parsing and checking
        /// </summary>
        private class ExpirationVersion
        {
            public enum validityComparator { equal, greaterOrEqual, lesserOrEqual };
            public validityComparator comparator;
            public int[] version;
            public string validVersion;

            public static bool tryParseExpirationVersion(string validVersion, out ExpirationVersion result)
            {
                try {
                    result = new ExpirationVersion(validVersion);
                    return true;
                }
                catch {
                    result = null;
                    return false;
                }
            }

            public ExpirationVersion(string validVersion)
            {
                // The text is kept with its prefix for display, before the prefix is stripped
                // below.
                this.validVersion = validVersion;
                if (validVersion.StartsWith("=")) {
                    comparator = validityComparator.equal;
                    validVersion = validVersion.Substring(1);
                } else if (validVersion.StartsWith(">=")) {
                    comparator = validityComparator.greaterOrEqual;
                    validVersion = validVersion.Substring(2);
                } else if (validVersion.StartsWith("<=")) {
                    comparator = validityComparator.lesserOrEqual;
                    validVersion = validVersion.Substring(2);
                } else {
                    comparator = validityComparator.equal;
                }
                version = parseVersion(validVersion);
            }

            private int[] parseVersion(string version)
            {
                string[] parts = version.Split('.');
                int[] i = new int[4];
                // Exactly four numeric parts are required. For example "7.0.2" throws.
                if (parts.Length != 4)
                    throw new Exception("Not a valid version number: " + version);
                for (int x = 0; x < 4; x++) {
                    i[x] = Int32.Parse(parts[x]);
                }
                return i;
            }

            public bool withinValidPeriod(string checkVersion)
            {
                int[] parsed = parseVersion(checkVersion);
                switch (comparator) {
                    case validityComparator.equal:
                        for (int x = 0; x < version.Length; ++x)
                            if (parsed[x] != version[x])
                                return false;
                        return true;
                    case validityComparator.greaterOrEqual:
                        for (int x = 0; x < version.Length; ++x) {
                            if (parsed[x] > version[x])
                                return true;
                            if (parsed[x] < version[x])
                                return false;
                        }
                        // Equal versions satisfy both ">=" and "<=".
                        return true;
                    case validityComparator.lesserOrEqual:
                        for (int x = 0; x < version.Length; ++x) {
                            if (parsed[x] < version[x])
                                return true;
                            if (parsed[x] > version[x])
                                return false;
                        }
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Parsing for the token API function
        /// The ProcessStartInfo and process starting classes are using the console interface for activazting the token
        /// </summary>
        public int checkkey2(string licenceKeyType, string sActivationKey, string newFileNameFullPath, string fnProduct, out string errString)
        {
            errString = "";
            string lastactstring = "";
            DataProviderRegistry dpReg = new DataProviderRegistry();
            DataNode dnFile = null;

            //Resetting the status entry in the registry before the check
            try {
                dnFile = dpReg.search("HKLM\\SOFTWARE\\Solbetec\\SignOn Solutions 7.0\\LicenceKeys", DataProvider.SearchScope.SubTree);
                DataAttribute daStatus = dnFile.getEntryByName(licenceKeyType + "s");
                if (daStatus == null) {
                    dnFile.addEntry(new DataAttribute(dnFile, licenceKeyType + "s", "", DataAttribute.State._NEW, 0));
                } else {
                    daStatus.changeValue("");
                }
                dpReg.update(dnFile, true);
            } catch { }

            //Depending on the activation parameter in the license key file,
            //we have to check or not check the activation
            if (sActivationKey.Length < 1 && activationRequired) {
                //Standard activation, coming from the LLV
                try {
                    // The stored activation entry is named after the key type plus "a", and the
                    // status entry after the key type plus "s". For type "X" these are "Xa" and
                    // "Xs".
                    dnFile.mapData(licenceKeyType + "a", ref lastactstring);
                } catch (Exception ex) {
                    errString = "Error Reading ResponseCode " + ex.Message;
                    return 1;
                }
            } else if (sActivationKey.Length > 1) {
                //the activation is passed in directly by the product
                lastactstring = sActivationKey;
            }
            else {
                //this is the test mode for activation check on.
                //in the license key the flag activation may be set to 1, but in general it is server side and not in the licence file
                lastactstring = "TEST";
            }
            
            
            //Building the command string for the token code adressing the API function
            string sArgs = "vlk " + lastactstring + " " + newFileNameFullPath;

            //Calling the process and waiting for an answer. -no cosole window should be visible
            string sStdOut, sStdErr;

            // Exit code 0 only means the product ran. The verdict is read back from the registry
            // status entry. Any other exit code, including the 3 that execConsoleProcess returns
            // when the start fails, ends in the install error below.
            int retcode = execConsoleProcess(fnProduct, sArgs, out sStdOut, out sStdErr);

            //Evaluation of the return code. The result of the called process is written into a registry entry.
            if (retcode == 0) //success call, now evaluate the answer
            {
                //Reading the DOM for further evaluation
                dnFile =
                    dpReg.search("HKLM\\SOFTWARE\\Solbetec\\SignOn Solutions 7.0\\LicenceKeys", DataProvider.SearchScope.SubTree);
                string dataret = "";
                //reading all entries in the temporary registry attribute
                try {
                    dnFile.mapData(licenceKeyType + "s", ref dataret);
                } catch (Exception ex) {
                    errString = "Error Reading keystatus " + ex.Message;
                    return 1;
                }
                //the entries are separated by split chars
                char[] charlog = { ';' };
                //split all entries
                string[] logentries = dataret.Split(charlog, StringSplitOptions.RemoveEmptyEntries);

                //Get the key has of the license key
                string keyhash = getLicKeyHash();
                //comparison of the key hashes
                //analyze the failure with the key hash, the result code and the reason text
                string sKeyHashCheck = "";
                string sLicRetCode = "";
                string sReason = "";
                
                //Reading the result with the split function after the system-like function of the Shell Command
                IEnumerator nums = logentries.GetEnumerator();
                int numpos = 0;
                while (nums.MoveNext() && nums.Current != null) {
                    //all entries are strings formatted os source text data
                    if (numpos == 0) {
                        sKeyHashCheck = (string)nums.Current;
                    }
                    if (numpos == 1) {
                        sLicRetCode = (string)nums.Current;
                    }
                    if (numpos == 2) {
                        sReason = (string)nums.Current;
                    }
                    numpos += 1;
                }

                //If the license key hashes are equal then the integrity of the license file is given.
                if (sKeyHashCheck != keyhash) {
                    errString = "Error loading new licence key: key hash not matching to the status";
                    return 1;
                }
                //if everything was ok: the result text is empty and the return code is "0";
                if (sLicRetCode == "0") {
                    return 0;
                }
                int iRetCode = 0;
                //Parsing is neccessary to send the integer as intention to the caller.
                //if the return code is not "0" the function returns but both return values
                errString = sReason;
                // A code that is not numeric still returns 1, and errString keeps the reason text
                // set just above.
                if (int.TryParse(sLicRetCode, out iRetCode)) {
                    return iRetCode;
                } else {
                    return 1;
                }
            }
            
            //if the token key is not loaded the call returns a comment.
            errString = "Error loading new licence key:the product may not be installed correctly";
            return 1;
        }
    }
}
