// Stand-in for the product binary that LicKey2012.checkkey2 starts as
// "<productfile> vlk <activation> <keyfile>". The real binary checks the key against the licence
// service; this stand-in has no such service and always refuses: for each key type in the file it
// writes "<hash>;<code>;<reason>" into the status value "<type>s" under the LicenceKeys key, with
// the file's own hash and a refusing code, and exits 0.
using System;
using Microsoft.Win32;
using Solbetec.Data;

static class Program
{
    const string LicenceKeys = "SOFTWARE\\Solbetec\\SignOn Solutions 7.0\\LicenceKeys";
    const int Refused = 2;

    static int Main(string[] args)
    {
        if (args.Length != 3 || args[0] != "vlk")
        {
            Console.Error.WriteLine("usage: ProductStandIn vlk <activation> <keyfile>");
            return 1;
        }
        DataNode root = new DataProviderTextFile(args[2]).search("", DataProvider.SearchScope.SubTree);
        DataNode hash;
        string h = root.childs.TryGetValue("HASH", out hash) ? (string)hash.getEntryByName("h")?.value : "";
        using (RegistryKey k = Registry.LocalMachine.OpenSubKey(LicenceKeys, true))
        {
            foreach (string type in root.childs.Keys)
            {
                if (type != "HASH")
                {
                    k.SetValue(type + "s", h + ";" + Refused + ";Licence key refused: no licence service can be reached");
                }
            }
        }
        return 0;
    }
}
