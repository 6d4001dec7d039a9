/*
 * Checks the configuration helpers that reconcile a profile tree with a tree of hardcoded
 * defaults, plus the path walker and the number parsers. Trees are built in memory through the
 * Node and Add helpers. Each test is judged by the values and the state flags the helpers leave on
 * nodes and attributes.
 */
using System;
using Solbetec.Data;
using Xunit;
using Flags = Solbetec.Data.CDataHelpers.ConfigFlags;

namespace Tests.Solbetec
{
    public class CDataHelpersTests
    {
        /// <summary>
        /// A null parent makes a root with the fixed path HKLM\P and a registry provider. Otherwise
        /// the constructor creates the child under the parent, and the tests then reach it through
        /// the parent's childs.
        /// </summary>
        static DataNode Node(DataNode parent, string name)
        {
            return parent == null ? new DataNode("HKLM\\P", new DataProviderRegistry()) : new DataNode(parent, name);
        }

        /// <summary>
        /// Passes the flags as uint and returns what addEntry returns, so a test can keep the
        /// attribute and check its state later.
        /// </summary>
        static DataAttribute Add(DataNode dn, string name, object value, DataAttribute.State state = DataAttribute.State._UNMODIFIED, Flags flags = 0)
        {
            return dn.addEntry(new DataAttribute(dn, name, value, state, (uint)flags));
        }

        /// <summary>
        /// Defaults tree: plain values a and b, a Hidden h, an n flagged NoDefaultValue, a
        /// capitalised Case, a Sub node with s, a hidden node, and a node named Port* holding p.
        /// </summary>
        static DataNode Hardcoded()
        {
            DataNode hc = Node(null, null);
            Add(hc, "a", "A");
            Add(hc, "b", "B");
            Add(hc, "h", "H", flags: Flags.Hidden);
            Add(hc, "n", "N", flags: Flags.NoDefaultValue);
            Add(hc, "Case", 1);
            DataNode sub = Node(hc, "Sub");
            Add(sub, "s", "S");
            // The Hidden flag is set on the node itself, not on an attribute.
            Node(hc, "Hidden").flags = (uint)Flags.Hidden;
            Add(Node(hc, "Port*"), "p", "P");
            return hc;
        }

        [Fact]
        public void AssignDefaultValuesAddsMissingItemsAndFixesCase()
        {
            DataNode profile = Node(null, null);
            Add(profile, "a", "mine");
            Add(profile, "case", 5);
            Node(profile, "sub");
            Node(profile, "Port1");
            Node(profile, "Other");

            CDataHelpers.ConfigAssignDefaultValues(profile, Hardcoded(), true);

            // Traced: a keeps the profile's value, and the missing b is added as _NEW. h (Hidden)
            // and n (NoDefaultValue) are not added. The lower-case case is marked _DELETE, and a
            // correctly cased Case is added as _NEW carrying the profile's 5, not the default 1.
            Assert.Equal("mine", profile.getEntryByName("a").value);
            Assert.Equal(DataAttribute.State._NEW, profile.getEntryByName("b").state);
            Assert.Null(profile.getEntryByName("h"));
            Assert.Null(profile.getEntryByName("n"));
            Assert.Equal(DataAttribute.State._DELETE, profile.getEntryByName("case").state);
            Assert.Equal(5, profile.getEntryByName("Case").value);
            Assert.Equal(DataAttribute.State._NEW, profile.getEntryByName("Case").state);
            // The profile's sub is found under the defaults' spelling Sub and marked _MODIFIED,
            // with its missing s filled in.
            DataNode sub = profile.childs["Sub"];
            Assert.Equal(DataNode.State._MODIFIED, sub.state);
            Assert.Equal("S", sub.getEntryByName("s").value);
            // The hidden default node is not copied. Port* adds its p to the existing Port1 but
            // not to Other, and no node literally named Port* appears.
            Assert.False(profile.childs.ContainsKey("Hidden"));
            Assert.Equal("P", profile.childs["Port1"].getEntryByName("p").value);
            Assert.Null(profile.childs["Other"].getEntryByName("p"));
            Assert.False(profile.childs.ContainsKey("Port*"));

            DataNode literal = Node(null, null);
            // With an empty profile and the third argument left out, Port* itself is created as a
            // _NEW node.
            CDataHelpers.ConfigAssignDefaultValues(literal, Hardcoded());
            Assert.Equal(DataNode.State._NEW, literal.childs["Port*"].state);
        }

        [Fact]
        public void AssignDefaultValuesThrowsOnTypeMismatch()
        {
            DataNode profile = Node(null, null);
            Add(profile, "a", 3);
            // A profile value whose type differs from the default (int 3 against the string "A")
            // throws a plain Exception, and its message names the attribute's full path.
            Exception e = Assert.Throws<Exception>(() => CDataHelpers.ConfigAssignDefaultValues(profile, Hardcoded(), true));
            Assert.Contains("ValueType Mismatch", e.Message);
            Assert.Contains("HKLM\\P\\a", e.Message);
        }

        [Fact]
        public void FiltersMarkDefaultsAndRevertUndoesThem()
        {
            DataNode hc = Node(null, null);
            Add(hc, "u", "D");
            Add(hc, "v", "D");
            Add(hc, "w", "D");
            Add(hc, "primary", "D", flags: Flags.OnlyEffectiveForPrimaryProfile);
            Add(Node(hc, "stored"), "x", "D");
            Add(Node(hc, "fresh"), "x", "D");

            DataNode profile = Node(null, null);
            DataAttribute u = Add(profile, "u", "D");
            DataAttribute v = Add(profile, "v", "D", DataAttribute.State._NEW);
            DataAttribute w = Add(profile, "w", "other", DataAttribute.State._NEW);
            Add(profile, "primary", "D");
            DataNode stored = Node(profile, "stored");
            Add(stored, "x", "D");
            DataNode fresh = Node(profile, "fresh");
            fresh.state = DataNode.State._NEW;
            Add(fresh, "x", "D", DataAttribute.State._NEW);

            // First filter: the stored u, equal to its default, stays _UNMODIFIED, while the _NEW
            // v, equal to its default, becomes _DEFAULT. Likewise the _NEW node fresh becomes
            // _DEFAULT and the stored node stays as it was.
            CDataHelpers.ConfigFilterOutDefaultValues(profile, hc, false);
            Assert.Equal(DataAttribute.State._UNMODIFIED, u.state);
            Assert.Equal(DataAttribute.State._DEFAULT, v.state);
            Assert.Equal(DataNode.State._UNMODIFIED, stored.state);
            Assert.Equal(DataNode.State._DEFAULT, fresh.state);

            // Revert puts _NEW back on what the filter marked _DEFAULT, and fresh's x is _NEW
            // afterwards.
            CDataHelpers.ConfigFilterOutDefaultValuesRevert(profile);
            Assert.Equal(DataAttribute.State._NEW, v.state);
            Assert.Equal(DataNode.State._NEW, fresh.state);
            Assert.Equal(DataAttribute.State._NEW, fresh.getEntryByName("x").state);

            // The second variant also marks stored items equal to their defaults as _DELETE (u and
            // the node stored). New items equal to their defaults still become _DEFAULT, and w
            // keeps _NEW because its value differs.
            CDataHelpers.ConfigFilterOutDefaultValues2(profile, hc, false);
            Assert.Equal(DataAttribute.State._DELETE, u.state);
            Assert.Equal(DataAttribute.State._DEFAULT, v.state);
            Assert.Equal(DataAttribute.State._NEW, w.state);
            Assert.Equal(DataNode.State._DELETE, stored.state);
            Assert.Equal(DataNode.State._DEFAULT, fresh.state);

            // The attribute flagged OnlyEffectiveForPrimaryProfile is removed from the profile
            // entirely, while the unflagged u stays.
            CDataHelpers.ConfigFilterOutPrimaryProfileValues(profile, hc, false);
            Assert.Null(profile.getEntryByName("primary"));
            Assert.NotNull(profile.getEntryByName("u"));
        }

        [Fact]
        public void GetSubDataNodeWalksOrCreatesTemporaryNodes()
        {
            DataNode root = Node(null, null);
            DataNode b = Node(Node(root, "a"), "b");
            // A leading backslash is accepted, and an empty path returns the start node itself. A
            // path with a missing step gives null unless the last argument is true. In that case
            // the missing nodes are created and linked into the tree, and the last one is _TEMP.
            Assert.Same(b, CDataHelpers.GetSubDataNode(root, "\\a\\b", false));
            Assert.Same(root, CDataHelpers.GetSubDataNode(root, "", false));
            Assert.Null(CDataHelpers.GetSubDataNode(root, "a\\x\\y", false));
            DataNode y = CDataHelpers.GetSubDataNode(root, "a\\x\\y", true);
            Assert.Equal(DataNode.State._TEMP, y.state);
            Assert.Same(y, root.childs["a"].childs["x"].childs["y"]);
        }

        [Fact]
        public void HexAndIntParsing()
        {
            int i;
            uint u;
            // tryIntFromHexOrIntText needs a lowercase 0x: 0xFFFFFFFF wraps to -1, 0X1F and bad
            // digits are rejected. intFromText wraps 4294967295 to -1 the same way. UintFromHex
            // takes an upper X and mixed-case digits but throws on more than eight digits. The try
            // methods report failure by returning false, the others by throwing Exception.
            Assert.True(CDataHelpers.tryIntFromHexOrIntText("0xFFFFFFFF", out i));
            Assert.Equal(-1, i);
            Assert.True(CDataHelpers.tryIntFromHexOrIntText("42", out i));
            Assert.Equal(42, i);
            Assert.False(CDataHelpers.tryIntFromHexOrIntText("0X1F", out i));
            Assert.False(CDataHelpers.tryIntFromHexOrIntText("0xZZ", out i));
            Assert.Equal(-1, CDataHelpers.intFromText("4294967295"));
            Assert.Throws<Exception>(() => CDataHelpers.intFromText("x"));
            Assert.Equal(0x1Fu, CDataHelpers.UintFromHex("0X1f"));
            Assert.Throws<Exception>(() => CDataHelpers.UintFromHex("0x123456789"));
            Assert.Throws<Exception>(() => CDataHelpers.UintFromHex("0xg"));
            Assert.True(CDataHelpers.tryHexToUint32("0xaB", out u));
            Assert.Equal(0xABu, u);
            Assert.False(CDataHelpers.tryHexToUint32("12345678901", out u));
            Assert.False(CDataHelpers.tryHexToUint32("0xg", out u));
        }
    }
}
