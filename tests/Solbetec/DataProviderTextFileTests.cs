/*
 * Reads INI-like text through DataProviderTextFile into a DataNode tree and checks sections,
 * repeated names, search bases and error reports. Read writes the text to a temp file and searches
 * the whole subtree from the empty base.
 */
using System;
using System.IO;
using Solbetec.Data;
using Xunit;

namespace Tests.Solbetec
{
    public class DataProviderTextFileTests
    {
        internal static DataNode Read(string text, out string file)
        {
            file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return new DataProviderTextFile(file).search("", DataProvider.SearchScope.SubTree);
        }

        [Fact]
        public void SectionsNestedNodesAndRepeatedNames()
        {
            // Traced: x repeated three times becomes a string array 1, 2, 3, and only the first =
            // splits, so y is a=b. [A\B] nests B inside A, and the section [\ sends w back to A,
            // not to B. Values stay strings, and the root ends with only A and C.
            DataNode root = Read("# comment\n\n[A]\nx=1\nx=2\nx=3\ny=a=b\n[A\\B]\nz=3\n[\\\nw=5\n[C]\nv=6\n", out _);
            DataNode a = root.childs["A"];
            Assert.Equal(new[] { "1", "2", "3" }, (string[])a.getEntryByName("x").value);
            Assert.Equal("a=b", a.getEntryByName("y").value);
            Assert.Equal("3", a.childs["B"].getEntryByName("z").value);
            Assert.Null(a.childs["B"].getEntryByName("w"));
            Assert.Equal("5", a.getEntryByName("w").value);
            Assert.Equal("6", root.childs["C"].getEntryByName("v").value);
            Assert.Equal(2, root.childs.Count);
        }

        [Fact]
        public void SearchBaseWhoseFirstSectionLiesOutsideGivesAnEmptyRoot()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[A]\nx=1\n[B\\C]\ny=2\n");
            // The file's first section, A, lies outside base B, and the result is a root named B
            // with no children even though B\C exists.
            DataNode root = new DataProviderTextFile(file).search("B", DataProvider.SearchScope.SubTree);
            Assert.Equal("B", root.getRdn());
            Assert.Empty(root.childs);
        }

        [Fact]
        public void LineWithoutEqualsFailsWithFileAndLine()
        {
            string file;
            // The error names the line number (3 here) and the text of the bad line.
            Exception e = Assert.ThrowsAny<Exception>(() => Read("[A]\nx=1\nbroken\n", out file));
            Assert.Contains(":3", e.Message);
            Assert.Contains("broken", e.Message);
        }
    }
}
