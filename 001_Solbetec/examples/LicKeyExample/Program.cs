using System;
using System.IO;
using Microsoft.Win32;
using Solbetec;

// Checks a licence key file with LicKey2012 and prints the result and the reports:
// mono LicKeyExample.exe [keyfile] [keytype]
static class Program
{
    static void Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string keyFile = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(dir, "sample.key");
        string keyType = args.Length > 1 ? args[1] : "SOS";
        // The product's installation creates this key on Windows.
        Registry.LocalMachine.CreateSubKey("SOFTWARE\\Solbetec\\SignOn Solutions 7.0\\LicenceKeys").Close();

        LicKey2012 key = new LicKey2012(keyFile, keyType, new DateTime(2025, 3, 1), "7.0.1.0",
            Path.Combine(dir, "ProductStandIn.exe"), "");
        Console.WriteLine("keyParseSuccess: " + key.keyParseSuccess);
        Console.WriteLine("keyParseFailReason: " + key.keyParseFailReason);
        Console.WriteLine("isDemoKey: " + key.isDemoKey() + ", KeyID: " + key.getKeyID() +
            ", Activation: " + key.getActivation() + ", KeyVersion: " + key.getKeyVersionn());
        if (key.getKeyVersionn() == 0)
            Environment.Exit(1); // the key's section couldn't be read, so there is nothing to report
        Console.Write(key.getLicKeyInfoText1());
        Console.Write(key.getLicKeyInfoText2());
        bool expired, updatesExpired, versionInvalid, activationFails;
        Console.WriteLine(key.getLicKeyInfoText3(out expired, out updatesExpired, out versionInvalid, out activationFails));
        Console.WriteLine("Expires: " + LicKey2012.getKeyExpire(keyFile, keyType).ToString("yyyy-MM-dd"));
    }
}
