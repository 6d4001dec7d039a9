/*
 * Verifies that a script DLL carries a valid Authenticode signature and that its certificate chain
 * matches one of a set of accepted subject-name paths. VerifyEmbeddedSignature passes the file to
 * WinVerifyTrust through the marshalled WinTrustFileInfo and WinTrustData structures.
 * VerifyScriptSignature calls it first, then builds an X509Chain for the signer and compares each
 * element's simple name against each accepted path in turn.
 */
using RenriLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Security.WinTrust
{
    #region WINTRUST related enum's .....

    /// <summary>
    /// The field order and sequential layout must match the native file-info structure that
    /// WinVerifyTrust reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    class WinTrustFileInfo
    {
        uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        IntPtr pszFilePath;     // Required, file name to be verified.	
        IntPtr hFile = IntPtr.Zero;	// Optional.	
        IntPtr pgKnownSubject = IntPtr.Zero;	// Optional.	

        public WinTrustFileInfo(String _filePath)
        {
            // The path is copied to unmanaged memory, which Dispose must free.
            pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }

    enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4
    }

    enum WinTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }

    enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5
    }

    enum WinTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1
    }

    #endregion

    #region WINTRUST signature verification.

    sealed class WinTrust
    {
        /// <summary>
        /// Passing INVALID_HANDLE_VALUE as the window handle tells WinVerifyTrust that no
        /// interactive user is present, so no UI is shown.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const String WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        #region P/Invoke WIN32 API

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            [In] IntPtr hwnd,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            [In] WinTrustData pWVTData
        );

        #endregion

        #region Winverifytrust methods.

        private WinTrust() { } //Do not allow to create instances of this class...

        public static bool VerifyEmbeddedSignature(String fileName)
        {
            WinTrustFileInfo WTFileInfo = new WinTrustFileInfo(fileName);
            WinTrustData WTData = new WinTrustData(WTFileInfo);
            Guid guidAction = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

            // Only a Success result counts. Any other result, such as an unsigned or tampered
            // file, gives false.
            Boolean isValidSignature = (WinVerifyTrust(INVALID_HANDLE_VALUE, guidAction, WTData) == WinVerifyTrustResult.Success);

            WTFileInfo.Dispose();
            WTData.Dispose();

            return isValidSignature;
        }

        public static Boolean VerifyScriptSignature(String scriptFilename, List<string[]> codeSignChain, Log log)
        {
            // A null or empty name is rejected before any native call is made.
            if (String.IsNullOrEmpty(scriptFilename))
            {
                return false;
            }
            if (VerifyEmbeddedSignature(scriptFilename))
            {
                try
                {
                    var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(scriptFilename));

                    X509Certificate2Collection collection = new X509Certificate2Collection();
                    // Certificates embedded in the file go into ExtraStore so the chain can use
                    // intermediates that are missing from the local stores.
                    collection.Import(scriptFilename);

                    for (int i = 0; i < codeSignChain.Count; i++)
                    {
                        var chain = new X509Chain();

                        foreach (X509Certificate2 certificate in collection)
                        {
                            chain.ChainPolicy.ExtraStore.Add(certificate);
                        }
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        // Revocation is not checked, and unknown revocation status is ignored, so
                        // the chain is judged on structure and trust.
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        chain.ChainPolicy.VerificationFlags =
                            X509VerificationFlags.IgnoreEndRevocationUnknown |
                            X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                            X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                            X509VerificationFlags.IgnoreRootRevocationUnknown;

                        chain.Build(cert);

                        // Element 0 is the signing certificate. Example: a chain of 3 elements can
                        // match only the 3-name entry, and each name must then match in order.
                        if (codeSignChain[i].GetLength(0) == chain.ChainElements.Count)
                        {
                            bool validChainPath = true;

                            for (int j = 0; j < codeSignChain[i].GetLength(0); j++)
                            {
                                if (chain.ChainElements[j].Certificate.GetNameInfo(X509NameType.SimpleName, false).ToLower() !=
                                    codeSignChain[i][j].ToLower())
                                {
                                    validChainPath = false;
                                }
                            }

                            if (validChainPath)
                            {
                                log.send("Script " + scriptFilename + ", signature and chain validation successful");
                                return true;
                            }
                        }
                    }
                    // Reached when no accepted path matched. The method falls through and returns
                    // false.
                    log.send("Script " + scriptFilename + ", signature chain validation failed!");
                }
                catch (Exception exc)
                {
                    log.send("Script " + scriptFilename + ", signature chain validation failed, exception: " + exc.Message);
                }
            }
            else
            {
                log.send("Script " + scriptFilename + ", signature validation failed!");
            }
            return false;
        }

        #endregion
    }

    #endregion
}
