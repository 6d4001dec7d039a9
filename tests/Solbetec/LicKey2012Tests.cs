/*
 * Checks LicKey2012 against a key text with several sections; the constructor's second argument
 * picks the section. Check writes the text to a temp file and hands the constructor a build date,
 * a version string and a product executable, by default ProductStandIn.exe beside the test
 * binaries. Results are read from keyParseSuccess, keyParseFailReason, checkretcode and the report
 * methods. The LicenceKeys registry key is created before every test. The ProductKey collection
 * keeps these tests from running at the same time as AgentProcessTests.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Solbetec;
using Xunit;

namespace Tests.Solbetec
{
    [Collection("ProductKey")]
    public class LicKey2012Tests
    {
        /// <summary>
        /// SOS is a full key with repeated Customer and MODULE_ lines, and ONE is a short key using
        /// the &gt;= comparator. BAD has a KeyVersion of 3, which the tests show is refused. HASH
        /// holds a single value.
        /// </summary>
        const string Key = "[SOS]\nKeyVersion=2\nKeyID=1001\nCustomerID=C-42\nCustomer=Example Ltd.\nCustomer=Main Street 1\n" +
            "CreationDate=01.02.2025\nExpirationDate=<=31.12.2030\nSeats=25\nOS=Linux\nMODULE_SSO=1\nMODULE_Proxy=2\nMODULE_Proxy=3\n" +
            "[ONE]\nKeyVersion=4\nCustomer=Single\nExpirationDate=>=01.01.2020\n[BAD]\nKeyVersion=3\n[HASH]\nh=0123456789abcdef\n";
        static readonly string StandIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductStandIn.exe");

        public LicKey2012Tests()
        {
            // Closed at once; only the key's existence matters.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Solbetec\\SignOn Solutions 7.0\\LicenceKeys").Close();
        }

        static LicKey2012 Check(string type, string product = null, int buildYear = 2025, string text = Key)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            // Only the year of the build date can be chosen; month and day are fixed.
            return new LicKey2012(file, type, new DateTime(buildYear, 3, 1), "7.0.1.0", product ?? StandIn, "");
        }

        [Fact]
        public void TheProductsRefusalReachesTheFailReason()
        {
            LicKey2012 key = Check("SOS");
            Assert.False(key.keyParseSuccess);
            // The fail reason carries the product's own message after a fixed prefix, and
            // checkretcode holds 2.
            Assert.Equal("Licence key refused: no licence service can be reached", key.keyParseFailReason);
            Assert.Equal(2, key.checkretcode);
        }

        [Fact]
        public void KeysThatFailBeforeTheProductIsAsked()
        {
            // The BAD section fails on its key version, and a section that does not exist gives
            // parse error (1). A build timestamp in an earlier year than the default makes the
            // check of the product binary fail.
            Assert.Equal("Couldn't parse the Key Version - not a valid License Key!", Check("BAD").keyParseFailReason);
            Assert.StartsWith("Couldn't parse licence key (1): ", Check("NONE").keyParseFailReason);
            LicKey2012 old = new LicKey2012(WriteKey(), "SOS",
                new DateTime(2018, 6, 1, 17, 29, 34), "7.0.1.0", StandIn, "");
            Assert.StartsWith("the product binary is not maching", old.keyParseFailReason);
        }

        static string WriteKey()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Key);
            return file;
        }

        [Fact]
        public void AProductThatLeavesNoMatchingStatusOrDoesNotStartFails()
        {
            // /bin/true starts and exits without leaving a status whose hash matches, while a path
            // that does not exist cannot be started. Each case gives its own reason.
            Assert.Equal("Error loading new licence key: key hash not matching to the status", Check("SOS", "/bin/true").keyParseFailReason);
            Assert.Equal("Error loading new licence key:the product may not be installed correctly", Check("SOS", "/nonexistent/product").keyParseFailReason);
        }

        [Fact]
        public void KeyExpireReadsEachComparatorForm()
        {
            string file = WriteKey();
            // ExpirationDate puts a comparator before the date. <= and >= give the date itself, ==
            // also accepts a time of day, and text that is not a date throws.
            Assert.Equal(new DateTime(2030, 12, 31), LicKey2012.getKeyExpire(file, "SOS"));
            Assert.Equal(new DateTime(2020, 1, 1), LicKey2012.getKeyExpire(file, "ONE"));
            File.WriteAllText(file, "[A]\nExpirationDate==24.07.2013 08:05:00\n[B]\nExpirationDate=soon\n");
            Assert.Equal(new DateTime(2013, 7, 24, 8, 5, 0), LicKey2012.getKeyExpire(file, "A"));
            Assert.Throws<Exception>(() => LicKey2012.getKeyExpire(file, "B"));
        }

        [Fact]
        public void ReportsOfAParsedFile()
        {
            LicKey2012 key = Check("SOS");
            // Text1 lists the key ID, the customer ID, a blank line and then each Customer line in
            // order. getModulesText turns every MODULE_ line into name=value and keeps repeats.
            Assert.Contains("KEY ID: 1001" + Environment.NewLine + "Customer ID: C-42" + Environment.NewLine + Environment.NewLine +
                "Example Ltd." + Environment.NewLine + "Main Street 1" + Environment.NewLine, key.getLicKeyInfoText1());
            Assert.Equal("SSO=1" + Environment.NewLine + "Proxy=2" + Environment.NewLine + "Proxy=3" + Environment.NewLine, key.getModulesText());
            string text2 = key.getLicKeyInfoText2();
            // The part of text2 before the ----- marker lists the remaining fields but leaves out
            // customer, ID, date, OS and the SSO module.
            string listed = text2.Substring(0, text2.IndexOf("-----"));
            Assert.Contains("KeyVersion=2", listed);
            Assert.Contains("Seats=25", listed);
            foreach (string hidden in new[] { "Customer", "KeyID", "CreationDate", "ExpirationDate", "OS=", "SSO" })
            {
                Assert.DoesNotContain(hidden, listed);
            }
            Assert.Contains("Proxy=3", text2);
            // The same SOS key whose product check fails in the first test still yields these
            // reports and an unsigned key ID.
            Assert.Equal(1001u, key.getKeyID());
            Assert.False(key.isDemoKey());

            LicKey2012 one = Check("ONE");
            Assert.Contains(Environment.NewLine + "Single" + Environment.NewLine, one.getLicKeyInfoText1());
            // ONE's KeyVersion 4 comes back as an unsigned value.
            Assert.Equal(4u, one.getKeyVersionn());
        }
    }
}
