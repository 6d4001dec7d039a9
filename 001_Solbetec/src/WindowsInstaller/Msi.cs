/*
 * Declares the Windows Installer functions from msi.dll that the program calls, with enums and
 * constants that mirror the native values they take and return. Database and record functions work
 * on handles that the caller releases with MsiCloseHandle, and package functions work on the
 * install handle from MsiOpenPackage. The UI callbacks receive messages whose kind sits in the top
 * byte. INSTALLLOGMODE turns each kind into a filter bit. One managed helper,
 * hasProductWithUpgradeCodeInstalled, looks up the first installed product sharing an upgrade
 * code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    internal static class Msi
    {
        /// <summary>
        /// Callback for MsiSetExternalUI; iMessageType holds an INSTALLMESSAGE kind in its top byte
        /// plus flag bits below, which INSTALLMESSAGE_MASK separates.
        /// </summary>
        public delegate int InstallUiHandler(IntPtr pvContext, uint iMessageType,
                                             string szMessage);

        /// <summary>
        /// Callback for MsiSetExternalUIRecord; the message arrives as a record handle read with
        /// MsiRecordGetString, MsiRecordGetInteger and MsiRecordGetFieldCount.
        /// </summary>
        public delegate int InstallUiHandlerRecord(IntPtr pvContext, uint iMessageType,
                                                   IntPtr hRecord);

        internal enum MsiDbPersistMode
        {
            ReadOnly = 0,
            Transact = 1,
            Direct = 2,
            Create = 3,
            CreateDirect = 4,
            // MSIDBOPEN_PATCHFILE is 32 / sizeof(TCHAR): 16 for the wide-character
            // MsiOpenDatabase below.
            PatchFile = 16
        }

        /// <summary>
        /// Each flag is 1 shifted by the message kind number, the top byte of the matching
        /// INSTALLMESSAGE. ERROR is 0x01000000, which shifted right 24 gives 1 and so flag 2; INFO
        /// gives 4 and flag 16; FATALEXIT gives 0 and flag 1. Combine flags with | to build the
        /// filter passed to MsiSetExternalUI.
        /// </summary>
        [Flags]
        public enum INSTALLLOGMODE
        {
            FATALEXIT = (1 << ((int)INSTALLMESSAGE.FATALEXIT >> 24)),
            ERROR = (1 << ((int)INSTALLMESSAGE.ERROR >> 24)),
            WARNING = (1 << ((int)INSTALLMESSAGE.WARNING >> 24)),
            USER = (1 << ((int)INSTALLMESSAGE.USER >> 24)),
            INFO = (1 << ((int)INSTALLMESSAGE.INFO >> 24)),
            RESOLVESOURCE = (1 << ((int)INSTALLMESSAGE.RESOLVESOURCE >> 24)),
            OUTOFDISKSPACE = (1 << ((int)INSTALLMESSAGE.OUTOFDISKSPACE >> 24)),
            ACTIONSTART = (1 << ((int)INSTALLMESSAGE.ACTIONSTART >> 24)),
            ACTIONDATA = (1 << ((int)INSTALLMESSAGE.ACTIONDATA >> 24)),
            COMMONDATA = (1 << ((int)INSTALLMESSAGE.COMMONDATA >> 24)),
            PROGRESS = (1 << ((int)INSTALLMESSAGE.PROGRESS >> 24)),
            INITIALIZE = (1 << ((int)INSTALLMESSAGE.INITIALIZE >> 24)),
            TERMINATE = (1 << ((int)INSTALLMESSAGE.TERMINATE >> 24)),
            SHOWDIALOG = (1 << ((int)INSTALLMESSAGE.SHOWDIALOG >> 24)),
            FILESINUSE = (1 << ((int)INSTALLMESSAGE.FILESINUSE >> 24)),
            RMFILESINUSE = (1 << ((int)INSTALLMESSAGE.RMFILESINUSE >> 24)),
            INSTALLSTART = (1 << ((int)INSTALLMESSAGE.INSTALLSTART >> 24)),
            INSTALLEND = (1 << ((int)INSTALLMESSAGE.INSTALLEND >> 24)),
        };

        public enum INSTALLMESSAGE
        {
            FATALEXIT = 0x00000000,
            ERROR = 0x01000000,
            WARNING = 0x02000000,
            USER = 0x03000000,
            INFO = 0x04000000,
            FILESINUSE = 0x05000000,
            RESOLVESOURCE = 0x06000000,
            OUTOFDISKSPACE = 0x07000000,
            ACTIONSTART = 0x08000000,
            ACTIONDATA = 0x09000000,
            PROGRESS = 0x0A000000,
            COMMONDATA = 0x0B000000,
            INITIALIZE = 0x0C000000,
            TERMINATE = 0x0D000000,
            SHOWDIALOG = 0x0E000000,
            /// <summary>
            /// Kinds jump from 0x0E to 0x19 here, so RMFILESINUSE maps to bit 25 of INSTALLLOGMODE.
            /// </summary>
            RMFILESINUSE = 0x19000000,
            INSTALLSTART = 0x1A000000,
            INSTALLEND = 0x1B000000,
        };

        internal enum MsiInstallLevel
        {
            Default = 0,
            Minimum = 1,
            Maximum = 65535
        }

        /// <summary>
        /// Values 0 to 5 pick one UI level; 0x20 and above are flags ORed onto a level, e.g. BASIC
        /// | HIDECANCEL = 0x23.
        /// </summary>
        public enum INSTALLUILEVEL
        {
            NOCHANGE = 0,   // UI unchanged from previous call to MsiSetInternalUI
            DEFAULT = 1,   // default UI is used
            NONE = 2,   // completely silent installation
            BASIC = 3,   // simple progress and error handling
            REDUCED = 4,   // authored UI, wizard dialogs suppressed
            FULL = 5,   // authored UI with wizards, progress, errors
            ENDDIALOG = 0x80,   // display success/failure dialog at end of install
            PROGRESSONLY = 0x40,   // display only progress dialog
            HIDECANCEL = 0x20,   // do not display the cancel button in basic UI
            SOURCERESONLY = 0x100,  // force display of source resolution even if quiet
            UACONLY = 0x200,   // display only the elevation prompt
        }

        internal enum MsiInstallState
        {
            NotUsed = -7,  // component disabled
            BadConfig = -6,  // configuration data corrupt
            Incomplete = -5,  // installation suspended or in progress
            SourceAbsent = -4,  // run from source, source is unavailable
            MoreData = -3,  // return buffer overflow
            InvalidArg = -2,  // invalid function argument
            Unknown = -1,  // unrecognized product or feature
            Broken = 0,  // broken
            Advertised = 1,  // advertised feature
            /// <summary>
            /// Removed shares value 1 with Advertised, so a result of 1 matches both members.
            /// </summary>
            Removed = 1,  // component being removed (action state, not settable)
            Absent = 2,  // uninstalled (or action state absent but clients remain)
            Local = 3,  // installed on local drive
            Source = 4,  // run from source, CD or net
            Default = 5, // use default, local or source
        }

        /// <summary>
        /// Backed by uint so E_Fail's value 0x80004005 fits.
        /// </summary>
        internal enum MsiError : uint
        {
            /// <summary>
            /// NoError and Success are both 0, so either name tests for success.
            /// </summary>
            NoError = 0,
            Success = 0,
            FileNotFound = 2,
            AccessDenied = 5,
            InvalidHandle = 6,
            NotEnoughMemory = 8,
            InvalidData = 13,
            OutOfMemory = 14,
            InvalidParameter = 87,
            OpenFailed = 110,
            DiskFull = 112,
            CallNotImplemented = 120,
            BadPathName = 161,
            NoData = 232,
            MoreData = 234,
            NoMoreItems = 259,
            Directory = 267,
            FileInvalid = 1006,
            AppHelpBlock = 1259,
            InstallServiceFailure = 1601,
            InstallUserExit = 1602,
            InstallFailure = 1603,
            InstallSuspend = 1604,
            UnknownProduct = 1605,
            UnknownFeature = 1606,
            UnknownComponent = 1607,
            UnknownProperty = 1608,
            InvalidHandleState = 1609,
            BadConfiguration = 1610,
            IndexAbsent = 1611,
            InstallSourceAbsent = 1612,
            InstallPackageVersion = 1613,
            ProductUninstalled = 1614,
            BadQuerySyntax = 1615,
            InvalidField = 1616,
            InstallAlreadyRunning = 1618,
            InstallPackageOpenFailed = 1619,
            InstallPackageInvalid = 1620,
            InstallUIFailure = 1621,
            InstallLogFailure = 1622,
            InstallLanguageUnsupported = 1623,
            InstallTransformFailure = 1624,
            InstallPackageRejected = 1625,
            FunctionNotCalled = 1626,
            FunctionFailed = 1627,
            InvalidTable = 1628,
            DatatypeMismatch = 1629,
            UnsupportedType = 1630,
            CreateFailed = 1631,
            InstallTempUnwritable = 1632,
            InstallPlatformUnsupported = 1633,
            InstallNotUsed = 1634,
            PatchPackageOpenFailed = 1635,
            PatchPackageInvalid = 1636,
            PatchPackageUnsupported = 1637,
            ProductVersion = 1638,
            InvalidCommandLine = 1639,
            InstallRemoteDisallowed = 1640,
            SuccessRebootInitiated = 1641,
            PatchTargetNotFound = 1642,
            InstallTransformRejected = 1643,
            InstallRemoteProhibited = 1644,
            InvalidDataType = 1804,
            BadUserName = 2202,

            /// <summary>
            /// 3010 also reports success, yet a comparison with Success alone does not match it.
            /// </summary>
            SucessRebootRequired = 3010,

            E_Fail = 0x80004005,  // E_FAIL
        }

        /// <summary>
        /// Equal to int.MinValue; MsiRecordGetInteger returns it for a null field.
        /// </summary>
        public const int MSI_NULL_INTEGER = unchecked((int)0x80000000);
        /// <summary>
        /// ANDing a callback's iMessageType with this leaves only the kind: 0x02000030 &amp;
        /// 0x1F000000 = 0x02000000, WARNING.
        /// </summary>
        public const int INSTALLMESSAGE_MASK = 0x1F000000;

        /// <summary>
        /// The U4 return is read as a 32-bit value, so negative states such as Unknown (-1) arrive
        /// as their enum members.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern MsiInstallState MsiQueryProductState(
                                                 [MarshalAs(UnmanagedType.LPWStr)] string product);

        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiDatabaseOpenView(IntPtr database,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string query,
                                                         out IntPtr view);

        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiViewExecute(IntPtr view, IntPtr record);

        /// <summary>
        /// record is ref, so the caller initializes it before the call; a fetch past the last row
        /// returns NoMoreItems.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiViewFetch(IntPtr view, ref IntPtr record);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern MsiError MsiEnumRelatedProducts(
            string lpUpgradeCode,
            uint dwReserved,
            uint iProductIndex,
            StringBuilder lpProductBuf);

        /// <summary>
        /// Looks only at index 0, so it reports the first related product even when several share
        /// the upgrade code. productCode is "" when none is installed, and any other error throws.
        /// </summary>
        public static void hasProductWithUpgradeCodeInstalled(string upgradeCode, out string productCode)
        {
            // 39 characters hold a braced product code GUID (38) plus the terminating null.
            StringBuilder productCodeBuffer = new StringBuilder(39);
            uint index = 0;

            MsiError result = Msi.MsiEnumRelatedProducts(upgradeCode, 0, index, productCodeBuffer);

            if (result == MsiError.NoMoreItems)
            {
                productCode = "";
                return;
            }
            else if (result == MsiError.Success)
            {
                productCode = productCodeBuffer.ToString();
                return;
            }
            else
            {
                throw new Exception(string.Format("MsiEnumRelatedProducts failed with error code: {0}", result));
            }
        }

        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiOpenDatabase(string path, MsiDbPersistMode persist, out IntPtr handle);

        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiInstallProduct(
                                        [MarshalAs(UnmanagedType.LPWStr)] string product,
                                        [MarshalAs(UnmanagedType.LPWStr)] string commandLine);

        [DllImport("Msi", CharSet = CharSet.Auto)]
        public static extern MsiError MsiConfigureProductEx(
                                        [MarshalAs(UnmanagedType.LPWStr)] string product,
                                        MsiInstallLevel level,
                                        MsiInstallState installState,
                                        [MarshalAs(UnmanagedType.LPWStr)] string commandLine);

        /// <summary>
        /// hProduct receives the install handle that MsiDoAction and MsiSetProperty take; release
        /// it with MsiCloseHandle.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiOpenPackage([MarshalAs(UnmanagedType.LPWStr)] string szPackagePath, out IntPtr hProduct);
        [DllImport("Msi")]
        public static extern MsiError MsiCloseHandle(IntPtr hAny);
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiDoAction(IntPtr hInstall, [MarshalAs(UnmanagedType.LPWStr)] string szAction);

        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiSetProperty(IntPtr hInstall, [MarshalAs(UnmanagedType.LPWStr)] string szName, [MarshalAs(UnmanagedType.LPWStr)] string szValue);

        /// <summary>
        /// Returns the UI level in effect before the call.
        /// </summary>
        [DllImport("Msi")]
        public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        // Tell Windows Installer to send all messages to a C# method for processing.
        [DllImport("Msi")]
        public static extern InstallUiHandler MsiSetExternalUI(InstallUiHandler puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext);

        /// <summary>
        /// Returns the previous handler through ppuiPrevHandler. For this and MsiSetExternalUI, the
        /// caller must keep the delegate referenced while Windows Installer can call it; the
        /// function pointer passed to native code does not keep it alive.
        /// </summary>
        [DllImport("Msi")]
        public static extern MsiError MsiSetExternalUIRecord(InstallUiHandlerRecord puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext, out InstallUiHandlerRecord ppuiPrevHandler);

        /// <summary>
        /// pcchResultBuf goes in as the buffer capacity in characters and comes back as the text
        /// length; MoreData means the buffer was too small, and the returned length tells how much
        /// is needed.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiFormatRecord(IntPtr hInstall, IntPtr hRecord, StringBuilder szResultBuf, ref uint pcchResultBuf);

        /// <summary>
        /// Same size contract as MsiFormatRecord.
        /// </summary>
        [DllImport("Msi", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport("Msi")]
        public static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

        /// <summary>
        /// Field 0 is not counted, so a record with fields 0 to 3 reports 3.
        /// </summary>
        [DllImport("Msi")]
        public static extern uint MsiRecordGetFieldCount(IntPtr hRecord);

    }
}
