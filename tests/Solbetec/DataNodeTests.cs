/*
 * Checks DataNode on small in-memory trees. It covers reading typed values with mapData and the
 * Log writer those reads report to. It also covers renaming and deleting, with the state changes
 * these leave for saving, and how full DNs are built from a provider's separator. Tree gives a
 * root at HKLM\X with one child c holding a string s, a string array m and an int n.
 */
using System;
using System.IO;
using RenriLix;
using Solbetec.Data;
using Xunit;

namespace Tests.Solbetec
{
    public class DataNodeTests
    {
        static DataNode Tree()
        {
            DataNode root = new DataNode("HKLM\\X", new DataProviderRegistry());
            DataNode child = new DataNode(root, "c");
            child.entries.Add(new DataAttribute(child, "s", "text"));
            child.entries.Add(new DataAttribute(child, "m", new[] { "a", "b" }));
            child.entries.Add(new DataAttribute(child, "n", 255));
            return root;
        }

        [Fact]
        public void MapDataReadsValuesDefaultsAndLogs()
        {
            DataNode c = Tree().childs["c"];
            string logFile = Path.GetTempFileName();
            // VERBOSE is needed for the value lines checked at the end of the test.
            c.log = new Log(logFile) { DebugLevel = Log.LogLevel.VERBOSE };
            string s = null; string[] m = null; uint n = 0;
            c.mapData("s", ref s);
            // Mapping a single string into a string array wraps it in a one-element array.
            c.mapData("s", ref m);
            Assert.Equal("text", s);
            Assert.Equal(new[] { "text" }, m);
            c.mapData("m", ref m);
            // The stored int 255 is read into a uint, and the log line shows it in decimal and in
            // hex.
            c.mapData("n", ref n);
            Assert.Equal(new[] { "a", "b" }, m);
            Assert.Equal(255u, n);
            // A missing name with a default argument assigns the default and logs it as DEFAULT.
            // Without a default, the same call throws for each of the three types.
            c.mapData("missing", ref s, "def");
            c.mapData("missing", ref m, new[] { "d" });
            c.mapData("missing", ref n, 7u);
            Assert.Equal("def", s);
            Assert.Equal(new[] { "d" }, m);
            Assert.Equal(7u, n);
            Assert.Throws<Exception>(() => c.mapData("missing", ref s));
            Assert.Throws<Exception>(() => c.mapData("missing", ref m));
            Assert.Throws<Exception>(() => c.mapData("missing", ref n));
            string log = File.ReadAllText(logFile);
            Assert.Contains("VERBOSE 'HKLM\\X\\c\\n' = 255 (0xFF)", log);
            Assert.Contains("'HKLM\\X\\c\\missing' = DEFAULT:'def'", log);
        }

        [Fact]
        public void LogDropsLevelsAboveDebugLevelAndKeepsBraces()
        {
            string logFile = Path.GetTempFileName();
            Log log = new Log(logFile);
            // With DebugLevel left unset, VERBOSE is dropped while INFO and ERROR are written. A
            // message with no arguments keeps its braces as literal text, and one with arguments
            // is formatted.
            log.send(Log.LogLevel.VERBOSE, "hidden {0}", 1);
            log.send("plain {not a format}");
            log.send("formatted {0}", 42);
            log.send(Log.LogLevel.ERROR, "error {x}");
            string text = File.ReadAllText(logFile);
            Assert.DoesNotContain("hidden", text);
            Assert.Contains("INFO plain {not a format}", text);
            Assert.Contains("INFO formatted 42", text);
            Assert.Contains("ERROR error {x}", text);
        }

        [Fact]
        public void RenameKeepsOldNameOfStoredNodes()
        {
            DataNode root = Tree();
            DataNode c = root.childs["c"];
            // Renaming a stored node moves it to its new key in the parent's childs and marks it
            // _MODIFIED. The node also keeps its old full DN.
            c.rename("d");
            Assert.Same(c, root.childs["d"]);
            Assert.False(root.childs.ContainsKey("c"));
            Assert.Equal(DataNode.State._MODIFIED, c.state);
            Assert.Equal("HKLM\\X\\d", c.getFdn());
            Assert.Equal("HKLM\\X\\c", c.getOldFdn());
            new DataNode(root, "e");
            // Renaming onto an existing sibling throws ArgumentException and leaves the key and
            // the DN as they were.
            Assert.Throws<ArgumentException>(() => c.rename("e"));
            Assert.Same(c, root.childs["d"]);
            Assert.Equal("HKLM\\X\\d", c.getFdn());

            DataNode n = new DataNode(root, "new") { state = DataNode.State._NEW };
            // A _NEW node stays _NEW when renamed, and its old DN reports the new name.
            n.rename("newer");
            Assert.Equal(DataNode.State._NEW, n.state);
            Assert.Equal("HKLM\\X\\newer", n.getOldFdn());
        }

        /// <summary>
        /// A provider whose DNs have their highest part on the right, as in LDAP.
        /// </summary>
        class HighPartRightProvider : DataProvider
        {
            /// <summary>
            /// Only the separator matters here; search and update are never called.
            /// </summary>
            public HighPartRightProvider() { dnSeperator = ","; }
            public override DataNode search(string searchBase, SearchScope searchScope, DataNode dnRoot) { throw new NotSupportedException(); }
            public override void update(DataNode dn, bool recursive) { throw new NotSupportedException(); }
        }

        [Fact]
        public void WithTheHighPartRightTheRdnStandsLeftInNewAndOldDNs()
        {
            DataNode root = new DataNode("ou=a,o=b", new HighPartRightProvider());
            Assert.Equal("ou=a,o=b", root.getFdn());
            DataNode c = new DataNode(root, "cn=c");
            c.rename("cn=d");
            // With this separator the RDN is put in front: cn=d joined to ou=a,o=b gives
            // cn=d,ou=a,o=b.
            Assert.Equal("cn=d,ou=a,o=b", c.getFdn());
            Assert.Equal("cn=c,ou=a,o=b", c.getOldFdn());
        }

        [Fact]
        public void DeleteOfNewNodeDropsItAndOfStoredNodeKeepsItForSaving()
        {
            DataNode root = Tree();
            DataNode n = new DataNode(root, "new") { state = DataNode.State._NEW };
            // A deleted _NEW node becomes _TEMP and is not queued in deleteChilds. A deleted
            // stored node becomes _DELETE, leaves childs and is queued in deleteChilds.
            n.delete();
            Assert.Equal(DataNode.State._TEMP, n.state);
            Assert.Empty(root.deleteChilds);

            DataNode c = root.childs["c"];
            c.delete();
            Assert.Equal(DataNode.State._DELETE, c.state);
            Assert.Empty(root.childs);
            Assert.Same(c, Assert.Single(root.deleteChilds));
        }
    }
}
