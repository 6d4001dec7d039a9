/*
 * Prepares the input for WinVerifyTrust when checking one file. WinTrustData copies a
 * WinTrustFileInfo into unmanaged memory and holds a pointer to it, and WinVerifyTrustResult names
 * the codes the check returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>
    /// WinVerifyTrust's answer: Success or the reason the file is not trusted.
    /// </summary>
    enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800b0001,
        ActionUnknown = 0x800b0002,
        SubjectFormUnknown = 0x800b0003,
        SubjectNotTrusted = 0x800b0004,
        FileNotSigned = 0x800b0100,
        SubjectExplicitlyDistrusted = 0x800b0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800b0101,
        SubjectCertificateRevoked = 0x800b010c,
        UntrustedRoot = 0x800b0109
    }

    /// <summary>
    /// The WINTRUST_DATA structure for checking one file without any UI.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    class WinTrustData
    {
        /// <summary>
        /// The fields are laid out in declaration order, so their order and types must follow the
        /// native structure. The size is measured from this class itself.
        /// </summary>
        uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        IntPtr PolicyCallbackData = IntPtr.Zero;
        IntPtr SIPClientData = IntPtr.Zero;
        WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
        WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
        WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
        IntPtr FileInfoPtr;
        WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
        IntPtr StateData = IntPtr.Zero;
        String URLReference = null;
        uint ProvFlags = 0;
        WinTrustDataUIContext UIContext = WinTrustDataUIContext.Execute;

        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            // The copy lives in COM task memory until Dispose frees it.
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // The last argument is false because the block is new and holds no earlier structure
            // to release.
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        public void Dispose()
        {
            // Clearing the pointer makes a second Dispose call do nothing.
            if (FileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(FileInfoPtr);
                FileInfoPtr = IntPtr.Zero;
            }
        }
    }
}
