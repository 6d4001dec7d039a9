/*
 * Reads single values from the Property table of a Windows Installer package through the native
 * msi.dll API. Each public method opens the package read-only, runs an SQL view over Property,
 * fetches one row and copies its Value column into a StringBuilder. Every handle it opened is
 * closed in a finally block, so a thrown exception does not leave the database open.
 * GetPropertyFromMSI binds any property name as a query parameter and returns null when no row
 * matches. GetMSIProductVersion asks only for ProductVersion, throws when the row is missing and
 * strips surrounding braces.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal class MSIInfo
{
    /// <summary>
    /// Passing IntPtr.Zero as phPersist opens the database read-only, because the read-only persist
    /// mode is the value zero.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiRecordGetString(IntPtr hRecord, uint uField, StringBuilder szValueBuf, ref uint pcchValueBuf);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiCloseHandle(IntPtr hAny);

    [DllImport("msi.dll", SetLastError = true)]
    private static extern IntPtr MsiCreateRecord(uint cParams);

    [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

    private const int ERROR_SUCCESS = 0;

    public enum MsiDbPersistMode
    {
        ReadOnly = 0,
    }

    public enum MsiError
    {
        Success = 0
    }

    /// <summary>
    /// Any failure to open, prepare or execute the view throws, with the numeric MSI error code in
    /// the message.
    /// </summary>
    public static string GetPropertyFromMSI(string msiPath, string propertyName)
    {
        IntPtr hDatabase = IntPtr.Zero;
        IntPtr hView = IntPtr.Zero;
        IntPtr hRecord = IntPtr.Zero;
        IntPtr hParams = IntPtr.Zero;
        string value = null;

        try
        {
            // Open the MSI database
            uint result = MsiOpenDatabase(msiPath, IntPtr.Zero, out hDatabase);
            if (result != ERROR_SUCCESS)
            {
                throw new Exception(string.Format("Failed to open MSI database. Error: {0}", result));
            }

            // Query the property
            string query = "SELECT `Value` FROM `Property` WHERE `Property` = ?";
            result = MsiDatabaseOpenView(hDatabase, query, out hView);
            if (result != ERROR_SUCCESS)
            {
                throw new Exception(string.Format("Failed to open view for query '{0}'. Error: {1}", query, result));
            }

            // The "?" marker in the query is filled from field 1 of this one-field record when the
            // view executes, so the name is never spliced into the SQL text.
            hParams = MsiCreateRecord(1);
            MsiRecordSetString(hParams, 1, propertyName);
            result = MsiViewExecute(hView, hParams);
            if (result != ERROR_SUCCESS)
            {
                throw new Exception(string.Format("Failed to execute view. Error: {0}", result));
            }

            // Fetch the record
            if (MsiViewFetch(hView, out hRecord) == ERROR_SUCCESS)
            {
                // The buffer holds 255 characters plus a terminator; a longer value makes
                // MsiRecordGetString return a non-success code, and the method throws.
                uint bufferSize = 256;
                StringBuilder buffer = new StringBuilder((int)bufferSize);
                result = MsiRecordGetString(hRecord, 1, buffer, ref bufferSize);
                if (result != ERROR_SUCCESS)
                {
                    throw new Exception(string.Format("Failed to get property value. Error: {0}", result));
                }

                value = buffer.ToString();
                return value;
            }
        }
        finally
        {
            // Clean up
            if (hRecord != IntPtr.Zero) MsiCloseHandle(hRecord);
            // Handles are released in the reverse order of opening: record, parameter record,
            // view, then database.
            if (hParams != IntPtr.Zero) MsiCloseHandle(hParams);
            if (hView != IntPtr.Zero) MsiCloseHandle(hView);
            if (hDatabase != IntPtr.Zero) MsiCloseHandle(hDatabase);
        }
        // Reached only when MsiViewFetch found no matching row, so value is still null here.
        return value;
    }

    public static string GetMSIProductVersion(string msiFile)
    {
        IntPtr hDatabase = IntPtr.Zero;
        // The database is opened before the try, so a failure here throws with nothing to close.
        // Since this MsiError names only Success, any other code prints as its number, e.g.
        // "MsiOpenDatabase failed: 110".
        MsiError result = (MsiError)MsiOpenDatabase(msiFile, IntPtr.Zero, out hDatabase);
        if (result != MsiError.Success)
        {
            throw new Exception("MsiOpenDatabase failed: " + result);
        }

        string query = "SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'";
        IntPtr hView = IntPtr.Zero;
        IntPtr hRecord = IntPtr.Zero;
        // The capacity of 4096 is later passed as the buffer size in characters.
        StringBuilder productVersion = new StringBuilder(4096);
        try
        {
            result = (MsiError)MsiDatabaseOpenView(hDatabase, query, out hView);
            if (result != MsiError.Success)
            {
                throw new Exception("MsiDatabaseOpenView failed: " + result);
            }

            result = (MsiError)MsiViewExecute(hView, IntPtr.Zero);
            if (result != MsiError.Success)
            {
                throw new Exception("MsiViewExecute failed: " + result);
            }

            // Unlike GetPropertyFromMSI, a package without a ProductVersion row is an error here,
            // not a null result.
            result = (MsiError)MsiViewFetch(hView, out hRecord);
            if (result != MsiError.Success)
            {
                throw new Exception("MsiViewFetch failed: " + result);
            }

            uint bufferSize = (uint)productVersion.Capacity;
            result = (MsiError)MsiRecordGetString(hRecord, 1, productVersion, ref bufferSize);
            if (result != MsiError.Success)
            {
                throw new Exception("MsiRecordGetString failed: " + result);
            }
        }
        finally
        {
            // Failures above throw, and the handles are closed all the same.
            if (hRecord != IntPtr.Zero) MsiCloseHandle(hRecord);
            if (hView != IntPtr.Zero) MsiCloseHandle(hView);
            MsiCloseHandle(hDatabase);
        }

        // Trim removes brace characters only at the ends, so "{1.2.3}" becomes "1.2.3" and "1.2.3"
        // comes back unchanged.
        return productVersion.ToString().Trim("{}".ToCharArray());
    }
}
