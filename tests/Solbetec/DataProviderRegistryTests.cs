/*
 * Runs DataProviderRegistry against real registry keys. Each test instance creates its own
 * uniquely named key under HKLM\SOFTWARE with a small tree of values, and Dispose removes it
 * again. This works per test because xUnit builds a new instance for each test and disposes it
 * afterwards. search is checked for how many levels each scope reads, and update for writing back
 * the state changes made on the returned tree.
 */
using System;
using Microsoft.Win32;
using Solbetec.Data;
using Xunit;

namespace Tests.Solbetec
{
    public class DataProviderRegistryTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID keeps each test's tree apart from others and from leftovers.
        /// </summary>
        readonly string key = "SOFTWARE\\SolbetecTest" + Guid.NewGuid().ToString("N");
        string Base { get { return "HKLM\\" + key; } }

        public DataProviderRegistryTests()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("r", "root");
                // CreateSubKey also creates the intermediate keys, so a and a\b exist after this
                // line, and later calls open them again to add values.
                k.CreateSubKey("a\\b\\c").SetValue("v", "deep");
                k.CreateSubKey("a").SetValue("v", 1);
                // A QWord value and an unexpanded string let the test check that update keeps
                // value kinds.
                k.CreateSubKey("a").SetValue("q", 5L, RegistryValueKind.QWord);
                k.CreateSubKey("a").SetValue("e", "%HOME%", RegistryValueKind.ExpandString);
                k.CreateSubKey("a\\b").SetValue("v", "b");
                k.CreateSubKey("x").SetValue("v", "x");
                k.CreateSubKey("y").SetValue("v", "y");
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void SearchReadsTheLevelsOfItsScope()
        {
            DataProviderRegistry dp = new DataProviderRegistry();
            // Base already reads the children with their values but no grandchildren, and OneLevel
            // gives the same depth. TwoLevel reaches b without c, and SubTree reaches c.
            DataNode root = dp.search(Base, DataProvider.SearchScope.Base);
            Assert.Equal("root", root.getEntryByName("r").value);
            Assert.Equal(1, root.childs["a"].getEntryByName("v").value);
            Assert.Empty(root.childs["a"].childs);
            Assert.Empty(dp.search(Base, DataProvider.SearchScope.OneLevel).childs["a"].childs);

            DataNode b = dp.search(Base, DataProvider.SearchScope.TwoLevel).childs["a"].childs["b"];
            Assert.Equal("b", b.getEntryByName("v").value);
            Assert.Empty(b.childs);

            b = dp.search(Base, DataProvider.SearchScope.SubTree).childs["a"].childs["b"];
            Assert.Equal("deep", b.childs["c"].getEntryByName("v").value);
        }

        [Fact]
        public void CurrentUserPathReadsItsOwnKey()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key + "\\a"))
            {
                k.SetValue("v", "user");
            }
            try
            {
                DataNode root = new DataProviderRegistry().search("HKCU\\" + key, DataProvider.SearchScope.OneLevel);
                // Only a exists under the HKCU key, so exactly one child shows that HKLM's copy
                // with a, x and y was not read.
                Assert.Equal("user", Assert.Single(root.childs).Value.getEntryByName("v").value);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void MissingKeyIsReported()
        {
            // Any exception type is accepted; only the message text is checked.
            Exception e = Assert.ThrowsAny<Exception>(() => new DataProviderRegistry().search(Base + "\\none", DataProvider.SearchScope.Base));
            Assert.Contains("Couldn't open registry key", e.Message);
        }

        [Fact]
        public void UpdateWritesNewChangedRenamedAndDeletedItems()
        {
            DataProviderRegistry dp = new DataProviderRegistry();
            DataNode root = dp.search(Base, DataProvider.SearchScope.SubTree);
            // Changes: add n with a value, change a's v to 2, delete r, delete b, and rename a. x
            // and y are swapped through a temporary name, so update must handle renaming onto a
            // name another node has just left.
            DataNode added = new DataNode(root, "n") { state = DataNode.State._NEW };
            added.addEntry(new DataAttribute(added, "nv", "new", DataAttribute.State._NEW));
            root.childs["a"].getEntryByName("v").changeValue(2);
            root.getEntryByName("r").state = DataAttribute.State._DELETE;
            root.childs["a"].childs["b"].delete();
            root.childs["a"].rename("renamed");
            DataNode x = root.childs["x"], y = root.childs["y"];
            x.rename("tmp");
            y.rename("x");
            x.rename("y");

            dp.update(root, true);

            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                // Expected: the renamed key keeps its other values with their kinds, including the
                // unexpanded %HOME%, and b is gone. x and y hold each other's values, and four
                // subkeys remain: n, renamed, x and y.
                Assert.Null(k.GetValue("r"));
                Assert.Equal("new", k.OpenSubKey("n").GetValue("nv"));
                Assert.Null(k.OpenSubKey("a"));
                Assert.Equal(2, k.OpenSubKey("renamed").GetValue("v"));
                Assert.Equal(RegistryValueKind.QWord, k.OpenSubKey("renamed").GetValueKind("q"));
                Assert.Equal("%HOME%", k.OpenSubKey("renamed").GetValue("e", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Null(k.OpenSubKey("renamed\\b"));
                Assert.Equal("y", k.OpenSubKey("x").GetValue("v"));
                Assert.Equal("x", k.OpenSubKey("y").GetValue("v"));
                Assert.Equal(4, k.GetSubKeyNames().Length);
            }
            // After update the renamed node is back to _UNMODIFIED.
            Assert.Equal(DataNode.State._UNMODIFIED, x.state);
        }
    }
}
