/*
 * Compares a profile tree of DataNode and DataAttribute objects with a hardcoded configuration
 * tree of the same shape, adjusts the profile's state markers, and supplies small comparison and
 * number-parsing helpers. ConfigAssignDefaultValues fills in missing attributes and child nodes
 * from the hardcoded tree as _NEW and renames entries that differ from it only in letter case. The
 * ConfigFilterOut methods walk both trees in parallel. They match attributes by exact name and
 * children by exact key, or by a trailing-"*" prefix when wildcards are on, and mark profile
 * values equal to the hardcoded ones as _DEFAULT or _DELETE. ConfigFilterOutDefaultValuesRevert
 * turns _DEFAULT back into _NEW throughout a subtree, and objectValuesEquals is the equality rule
 * every value comparison here uses.
 */
using System;
using System.Collections.Generic;

namespace Solbetec.Data
{
    /// <summary>
    /// Holds no fields, so the tree arguments are the only state a call works on; every member
    /// except numFromHex is static.
    /// </summary>
    public class CDataHelpers
    {
        /// <summary>
        /// Bit values combined with |, read from the Flags of hardcoded attributes and the flags of
        /// hardcoded nodes; for example 5 means Hidden together with
        /// OnlyEffectiveForPrimaryProfile.
        /// </summary>
        [Flags]
        public enum ConfigFlags : uint
        {
            /// <summary>
            /// Either this bit or NoDefaultValue stops ConfigAssignDefaultValues from creating a
            /// missing entry or node.
            /// </summary>
            Hidden = 1,
            NoDefaultValue = 2,
            /// <summary>
            /// ConfigFilterOutPrimaryProfileValues removes a profile attribute whose hardcoded
            /// counterpart carries this bit.
            /// </summary>
            OnlyEffectiveForPrimaryProfile = 4
        }
        /// <summary>
        /// Marks profile values equal to the hardcoded defaults. A matching attribute in state
        /// _UNMODIFIED becomes _DELETE, and a matching attribute in any other state becomes
        /// _DEFAULT. Unlike ConfigFilterOutDefaultValues, it also acts on already stored data. A
        /// child left with only _DELETE or _DEFAULT below it becomes _DEFAULT if it was _NEW, or
        /// _DELETE if it was _UNMODIFIED.
        /// </summary>
        public static void ConfigFilterOutDefaultValues2(DataNode dnRootProfile, DataNode dnHardcodedConfiguration, bool withWildcards)
        {
            // Do subentries
            foreach (DataAttribute currentHardcodedAttribute in dnHardcodedConfiguration.entries)
            {
                // Only the first profile attribute with this exact name is examined; the break
                // below ends the scan.
                for (int attribIterator = 0; attribIterator < dnRootProfile.entries.Count; attribIterator++)
                {
                    DataAttribute currentRootAttribute = dnRootProfile.entries[attribIterator];
                    if (currentRootAttribute.name == currentHardcodedAttribute.name)
                    {
                        // Values that differ leave the attribute's state as it is; differing
                        // runtime types also count as different, so int 5 and string "5" are not
                        // equal.
                        if (!CDataHelpers.objectValuesEquals(currentRootAttribute.value, currentHardcodedAttribute.value))
                        {
                            // Just do nothing, this value is not a default value
                        }
                        else
                        {
                            if (currentRootAttribute.state == DataAttribute.State._UNMODIFIED)
                            {
                                // We have a nondefault value in the hive, but this is the default value
                                currentRootAttribute.state = DataAttribute.State._DELETE;
                            }
                            else
                            {
                                // Do not save this new value
                                currentRootAttribute.state = DataAttribute.State._DEFAULT;
                            }
                        }
                        // Further same-named profile entries, if any, are never checked.
                        break;
                    }
                }
            }

            // Do childs
            foreach (KeyValuePair<string, DataNode> currentHardcodedDataNode in dnHardcodedConfiguration.childs)
            {
                DataNode currentRootDataNode = null;

                // A hardcoded key such as "Port*" applies its subtree to every profile child whose
                // key starts with "Port", e.g. "Port1" and "PortA". The continue means those
                // children are never re-marked themselves by the node check below.
                if (withWildcards && currentHardcodedDataNode.Key.EndsWith("*"))
                {
                    // Drops only the final "*", so a bare "*" gives an empty prefix that every
                    // child key starts with.
                    string key = currentHardcodedDataNode.Key.Substring(0, currentHardcodedDataNode.Key.Length - 1);
                    foreach (KeyValuePair<string, DataNode> currentRootDataNodePair in dnRootProfile.childs)
                    {
                        if (currentRootDataNodePair.Key.StartsWith(key))
                        {
                            ConfigFilterOutDefaultValues2(currentRootDataNodePair.Value, currentHardcodedDataNode.Value, withWildcards);
                        }
                    }
                    continue;
                }

                // Hardcoded children with no exact profile counterpart are skipped; this method
                // adds no nodes.
                if (dnRootProfile.childs.ContainsKey(currentHardcodedDataNode.Key))
                {
                    currentRootDataNode = dnRootProfile.childs[currentHardcodedDataNode.Key];
                    // Recursing first lets the check below see the final states of the child's own
                    // entries and children.
                    ConfigFilterOutDefaultValues2(currentRootDataNode, currentHardcodedDataNode.Value, withWildcards);

                    // Only default values and deleted values below or no Data at all
                    if (currentRootDataNode.state == DataNode.State._NEW || currentRootDataNode.state == DataNode.State._UNMODIFIED)
                    {
                        // Any entry or child in another state, such as _NEW or _MODIFIED, clears
                        // this flag and leaves the node's state unchanged.
                        bool onlyDefaultOrUnmodified = true;
                        foreach (DataAttribute currentAttribute in currentRootDataNode.entries)
                        {
                            if (currentAttribute.state != DataAttribute.State._DELETE && currentAttribute.state != DataAttribute.State._DEFAULT)
                            {
                                onlyDefaultOrUnmodified = false;
                                break;
                            }
                        }

                        foreach (KeyValuePair<string, DataNode> currentNode in currentRootDataNode.childs)
                        {
                            if (currentNode.Value.state != DataNode.State._DELETE && currentNode.Value.state != DataNode.State._DEFAULT)
                            {
                                onlyDefaultOrUnmodified = false;
                                break;
                            }
                        }

                        if (onlyDefaultOrUnmodified)
                        {
                            // Example: a _NEW node whose only entry became _DEFAULT is set to
                            // _DEFAULT, while an _UNMODIFIED node in the same situation is set to
                            // _DELETE.
                            if (currentRootDataNode.state == DataNode.State._NEW)
                            {
                                currentRootDataNode.state = DataNode.State._DEFAULT;
                            }
                            else
                            {
                                currentRootDataNode.state = DataNode.State._DELETE; // will get deleted on next save operation
                            }
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Removes every profile attribute whose hardcoded counterpart has the
        /// OnlyEffectiveForPrimaryProfile bit, without comparing values. It then recurses like the
        /// other filters and marks a _NEW child _DEFAULT when all its entries and children are
        /// _DEFAULT.
        /// </summary>
        public static void ConfigFilterOutPrimaryProfileValues(DataNode dnRootProfile, DataNode dnHardcodedConfiguration, bool withWildcards)
        {
            // Do subentries
            foreach (DataAttribute currentHardcodedAttribute in dnHardcodedConfiguration.entries)
            {
                // The uint flags are reinterpreted as ConfigFlags so the bit test below can use
                // the enum member.
                ConfigFlags currentHardcodedAttributeFlags = (ConfigFlags)currentHardcodedAttribute.Flags;
                for (int attribIterator = 0; attribIterator < dnRootProfile.entries.Count; attribIterator++)
                {
                    // Removal happens right before the break, so deleting at attribIterator never
                    // disturbs the loop index; only the first same-named entry is removed.
                    if (dnRootProfile.entries[attribIterator].name == currentHardcodedAttribute.name)
                    {
                        if (0 != (currentHardcodedAttributeFlags & ConfigFlags.OnlyEffectiveForPrimaryProfile))
                        {
                            // remove this subvalue, as we list it in our saving lists
                            dnRootProfile.entries.RemoveAt(attribIterator);
                        }

                        break;
                    }

                }
            }

            // Do childs (Only Wildcards)
            foreach (KeyValuePair<string, DataNode> currentHardcodedDataNode in dnHardcodedConfiguration.childs)
            {
                DataNode currentRootDataNode = null;


                // Wildcard handling is the same as in the other filters: each profile child whose
                // key starts with the prefix is recursed into, and the child itself is not
                // re-marked.
                if (withWildcards && currentHardcodedDataNode.Key.EndsWith("*"))
                {
                    string key = currentHardcodedDataNode.Key.Substring(0, currentHardcodedDataNode.Key.Length - 1);
                    foreach (KeyValuePair<string, DataNode> currentRootDataNodePair in dnRootProfile.childs)
                    {
                        if (currentRootDataNodePair.Key.StartsWith(key))
                        {
                            ConfigFilterOutPrimaryProfileValues(currentRootDataNodePair.Value, currentHardcodedDataNode.Value, withWildcards);
                        }
                    }
                    continue;
                }

                // Children without an exact key match are ignored.
                if (dnRootProfile.childs.ContainsKey(currentHardcodedDataNode.Key))
                {
                    currentRootDataNode = dnRootProfile.childs[currentHardcodedDataNode.Key];
                    ConfigFilterOutPrimaryProfileValues(currentRootDataNode, currentHardcodedDataNode.Value, withWildcards);

                    // Datanode is new, filter it out
                    if (currentRootDataNode.state == DataNode.State._NEW)
                    {
                        // Unlike ConfigFilterOutDefaultValues2, an entry or child in state _DELETE
                        // keeps the node here. A _NEW node with no entries and no children still
                        // ends up _DEFAULT.
                        bool isSubValueFiltered = true;
                        foreach (DataAttribute currentAttribute in currentRootDataNode.entries)
                        {
                            if (currentAttribute.state != DataAttribute.State._DEFAULT)
                            {
                                isSubValueFiltered = false;
                                break;
                            }
                        }

                        foreach (KeyValuePair<string, DataNode> currentNode in currentRootDataNode.childs)
                        {
                            if (currentNode.Value.state != DataNode.State._DEFAULT)
                            {
                                isSubValueFiltered = false;
                                break;
                            }
                        }

                        if (isSubValueFiltered)
                        {
                            currentRootDataNode.state = DataNode.State._DEFAULT;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks only what was never stored: a _NEW attribute equal to its hardcoded value becomes
        /// _DEFAULT, and so does a _NEW child whose entries and children are all _DEFAULT. Nothing
        /// is set to _DELETE, so ConfigFilterOutDefaultValuesRevert can restore every change.
        /// Example: a _NEW "Timeout" of 30 against a hardcoded 30 becomes _DEFAULT, while 60 stays
        /// _NEW.
        /// </summary>
        public static void ConfigFilterOutDefaultValues(DataNode dnRootProfile, DataNode dnHardcodedConfiguration, bool withWildcards)
        {
            // Do subentries
            foreach (DataAttribute currentHardcodedAttribute in dnHardcodedConfiguration.entries)
            {
                for (int attribIterator = 0; attribIterator < dnRootProfile.entries.Count; attribIterator++)
                {
                    DataAttribute currentRootAttribute = dnRootProfile.entries[attribIterator];
                    if (currentRootAttribute.name == currentHardcodedAttribute.name)
                    {
                        // An attribute that is _UNMODIFIED or _MODIFIED keeps its state even when
                        // it equals the default.
                        if (currentRootAttribute.state == DataAttribute.State._NEW && objectValuesEquals(currentRootAttribute.value, currentHardcodedAttribute.value))
                        {
                            currentRootAttribute.state = DataAttribute.State._DEFAULT;
                        }
                        break;
                    }

                }
            }

            // Do childs
            foreach (KeyValuePair<string, DataNode> currentHardcodedDataNode in dnHardcodedConfiguration.childs)
            {
                DataNode currentRootDataNode = null;


                // Same prefix expansion as in ConfigFilterOutDefaultValues2; matched children are
                // recursed into but not marked themselves.
                if (withWildcards && currentHardcodedDataNode.Key.EndsWith("*"))
                {
                    string key = currentHardcodedDataNode.Key.Substring(0, currentHardcodedDataNode.Key.Length - 1);
                    foreach (KeyValuePair<string, DataNode> currentRootDataNodePair in dnRootProfile.childs)
                    {
                        if (currentRootDataNodePair.Key.StartsWith(key))
                        {
                            ConfigFilterOutDefaultValues(currentRootDataNodePair.Value, currentHardcodedDataNode.Value, withWildcards);
                        }
                    }
                    continue;
                }

                // Hardcoded children missing from the profile are skipped.
                if (dnRootProfile.childs.ContainsKey(currentHardcodedDataNode.Key))
                {
                    currentRootDataNode = dnRootProfile.childs[currentHardcodedDataNode.Key];
                    ConfigFilterOutDefaultValues(currentRootDataNode, currentHardcodedDataNode.Value, withWildcards);

                    // Datanode is new, filter it out
                    if (currentRootDataNode.state == DataNode.State._NEW)
                    {
                        // Starts true, so a _NEW node with no entries and no children is marked
                        // _DEFAULT.
                        bool isSubValueFiltered = true;
                        foreach (DataAttribute currentAttribute in currentRootDataNode.entries)
                        {
                            if (currentAttribute.state != DataAttribute.State._DEFAULT)
                            {
                                isSubValueFiltered = false;
                                break;
                            }
                        }

                        foreach (KeyValuePair<string, DataNode> currentNode in currentRootDataNode.childs)
                        {
                            if (currentNode.Value.state != DataNode.State._DEFAULT)
                            {
                                isSubValueFiltered = false;
                                break;
                            }
                        }

                        if (isSubValueFiltered)
                        {
                            currentRootDataNode.state = DataNode.State._DEFAULT;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns every _DEFAULT attribute and child node below dnRootProfile back into _NEW, depth
        /// first, and leaves dnRootProfile's own state alone. Nothing records which filter set a
        /// _DEFAULT, so values marked by ConfigFilterOutDefaultValues2 or
        /// ConfigFilterOutPrimaryProfileValues are reverted the same way.
        /// </summary>
        public static void ConfigFilterOutDefaultValuesRevert(DataNode dnRootProfile)
        {
            foreach (DataAttribute currentRootAttribute in dnRootProfile.entries)
            {
                if (currentRootAttribute.state == DataAttribute.State._DEFAULT)
                {
                    currentRootAttribute.state = DataAttribute.State._NEW;
                }
            }

            foreach (KeyValuePair<string, DataNode> currentRootDataNodePair in dnRootProfile.childs)
            {
                DataNode currentRootDataNode = currentRootDataNodePair.Value;
                // Recursion covers the whole subtree, including children whose own state is not
                // _DEFAULT.
                ConfigFilterOutDefaultValuesRevert(currentRootDataNode);
                if (currentRootDataNode.state == DataNode.State._DEFAULT)
                {
                    currentRootDataNode.state = DataNode.State._NEW;
                }
            }
        }

        /// <summary>
        /// Merges the hardcoded tree into the profile. Each missing attribute or child is created
        /// as _NEW with the hardcoded value, unless its flags carry Hidden or NoDefaultValue. Names
        /// that match only when letter case is ignored are changed to the hardcoded spelling. An
        /// existing attribute whose value has a different runtime type from the default throws.
        /// Recursion continues into every matched or newly created child and, with wildcards, into
        /// each profile child matching a "prefix*" key.
        /// </summary>
        public static void ConfigAssignDefaultValues(DataNode dnRootProfile, DataNode dnHardcodedConfiguration, bool withWildcards)
        {
            // Do Hardcoded Config
            // Do subentries
            foreach (DataAttribute currentHardcodedAttribute in dnHardcodedConfiguration.entries)
            {
                // exactKeyMatch stays true when nothing matches, so the rename step below runs
                // only after a case-only match.
                bool keyExists = false;
                bool exactKeyMatch = true;
                DataAttribute currentRootAttribute = null;
                foreach (DataAttribute tempRootAttribute in dnRootProfile.entries)
                {
                    if (tempRootAttribute.name == currentHardcodedAttribute.name)
                    {
                        keyExists = true;
                        currentRootAttribute = tempRootAttribute;
                        break;
                    }
                    else if (tempRootAttribute.name.ToLower().Equals (currentHardcodedAttribute.name.ToLower()))
                    {
                        keyExists = true;
                        exactKeyMatch = false;
                        currentRootAttribute = tempRootAttribute;
                        break;
                    }
                }


                // Masking a uint can't give a negative number, so <= 0 here means the bit is
                // clear.
                if (!keyExists && ((currentHardcodedAttribute.Flags & (uint)ConfigFlags.Hidden) <= 0 && (currentHardcodedAttribute.Flags & (uint)ConfigFlags.NoDefaultValue) <= 0))
                {
                    // The new entry starts _NEW with the hardcoded value, so
                    // ConfigFilterOutDefaultValues can later mark it _DEFAULT.
                    dnRootProfile.entries.Add(new DataAttribute(dnRootProfile, currentHardcodedAttribute.name, currentHardcodedAttribute.value, DataAttribute.State._NEW));

                }
                else if (keyExists) // uncomparable when different types
                {
                    // if the current value in the Datanode and the value in hardcodedConfig are of same type
                    // nothing is done, otherwise an exception is thrown, including the key that causes an error

                    if (currentHardcodedAttribute.value.GetType() != currentRootAttribute.value.GetType())
                    {
                        // The message holds the attribute's full DN, its name and the expected
                        // type; for example, a string stored where the default is an int reports
                        // System.Int32 expected.
                        throw new Exception("ValueType Mismatch! " + Environment.NewLine + currentRootAttribute.containingDataNode.getFdn() + "\\" + currentRootAttribute.name + Environment.NewLine + currentHardcodedAttribute.value.GetType().ToString() + " expected.");
                    }
                }
                // After a case-only match, a copy under the hardcoded name carrying the profile's
                // value is added as _NEW. The old spelling is marked _DELETE but stays in entries.
                if (!exactKeyMatch)
                {

                    dnRootProfile.entries.Add(new DataAttribute(dnRootProfile, currentHardcodedAttribute.name, currentRootAttribute.value, DataAttribute.State._NEW));
                    currentRootAttribute.state = DataAttribute.State._DELETE;

                }
            }

            // Do childs
            foreach (KeyValuePair<string, DataNode> currentHardcodedDataNode in dnHardcodedConfiguration.childs)
            {
                bool keyExists = false;
                bool exactKeyMatch = true;
                KeyValuePair<string, DataNode> currentRootDataNodePair = new KeyValuePair<string, DataNode>();
                DataNode currentRootDataNode = null;



                // Wildcard keys never create nodes; they only recurse into existing profile
                // children whose keys start with the prefix.
                if (withWildcards && currentHardcodedDataNode.Key.EndsWith("*"))
                {
                    string key = currentHardcodedDataNode.Key.Substring(0, currentHardcodedDataNode.Key.Length - 1);
                    foreach (KeyValuePair<string, DataNode> tempRootDataNodePair in dnRootProfile.childs)
                    {
                        if (tempRootDataNodePair.Key.StartsWith(key))
                        {
                            ConfigAssignDefaultValues(tempRootDataNodePair.Value, currentHardcodedDataNode.Value, withWildcards);
                        }
                    }
                    continue;
                }


                // An exact key is tried first and needs no renaming.
                if (dnRootProfile.childs.ContainsKey(currentHardcodedDataNode.Key))
                {
                    currentRootDataNode = dnRootProfile.childs[currentHardcodedDataNode.Key];
                    keyExists = true;
                }
                else
                {
                    foreach (KeyValuePair<string, DataNode> tempRootDataNodePair in dnRootProfile.childs)
                    {
                        // Case-insensitive comparison; the first child that matches is used.
                        if (String.Compare(currentHardcodedDataNode.Key, tempRootDataNodePair.Key, true) == 0)
                        {
                            keyExists = true;
                            exactKeyMatch = false;
                            currentRootDataNodePair = tempRootDataNodePair;
                            break;
                        }
                    }

                    if (keyExists && !exactKeyMatch)
                    {
                        // rename re-keys the child in dnRootProfile.childs under the hardcoded
                        // spelling and makes it _MODIFIED unless it is _NEW. The foreach above has
                        // already ended, so changing the dictionary here doesn't break
                        // enumeration.
                        currentRootDataNodePair.Value.rename(currentHardcodedDataNode.Key);
                        currentRootDataNode = currentRootDataNodePair.Value;
                    }
                }


                if (!keyExists && ((currentHardcodedDataNode.Value.flags & (uint)ConfigFlags.Hidden) <= 0 && (currentHardcodedDataNode.Value.flags & (uint)ConfigFlags.NoDefaultValue) <= 0))
                {

                    // The DataNode constructor itself adds the new node to dnRootProfile.childs
                    // under this key.
                    currentRootDataNode = new DataNode(dnRootProfile, currentHardcodedDataNode.Key);
                    currentRootDataNode.state = DataNode.State._NEW;
                }

                // Null only when the key is missing and the hardcoded node is Hidden or
                // NoDefaultValue; that whole subtree is then skipped.
                if (currentRootDataNode != null)
                {
                    ConfigAssignDefaultValues(currentRootDataNode, currentHardcodedDataNode.Value, withWildcards);
                }
            }
        }
        /// <summary>
        /// Runs the same merge without wildcard expansion, so a key ending in "*" is looked up
        /// literally and may be created under that literal name.
        /// </summary>
        public static void ConfigAssignDefaultValues(DataNode dnRootProfile, DataNode dnHardcodedConfiguration)
        {
            ConfigAssignDefaultValues(dnRootProfile, dnHardcodedConfiguration, false);
        }


        /// <summary>
        /// Walks down from rootDN along dnPath split by the provider's dnSeperator, taking segments
        /// left to right whatever dnHighPartRight says; empty segments are dropped, so an empty
        /// path returns rootDN. A missing segment returns null, or, with
        /// createTemporaryChildsIfNotExist, creates a _TEMP node attached to the tree and goes on.
        /// For example, "a/b" with separator "/" and only "a" present adds a _TEMP "b" under "a".
        /// </summary>
        public static DataNode GetSubDataNode(DataNode rootDN, string dnPath, bool createTemporaryChildsIfNotExist)
        {
            string[] dnNodes = dnPath.Split(new string[] { rootDN.dp.dnSeperator }, StringSplitOptions.RemoveEmptyEntries);
            DataNode currentChild = rootDN;
            foreach (string currentNode in dnNodes)
            {
                if (currentChild.childs.ContainsKey(currentNode))
                {
                    currentChild = currentChild.childs[currentNode];
                }
                else if (createTemporaryChildsIfNotExist)
                {
                    // The constructor adds the _TEMP node to currentChild.childs, so it stays in
                    // the tree after this call returns.
                    currentChild = new DataNode(currentChild, currentNode) { state = DataNode.State._TEMP };
                }
                else
                {
                    return null;
                }
            }
            return currentChild;
        }

        /// <summary>
        /// Compares element by element with ordinal string equality, and order matters: {"a","b"}
        /// and {"b","a"} differ. Both arrays are dereferenced, so neither may be null.
        /// </summary>
        public static bool StringArrayEqual(string[] a, string[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Values are equal only when both have the same runtime type, so boxed int 1 and uint 1
        /// differ. int and string compare by value and string[] element by element. GetType is
        /// called on both arguments, so neither may be null.
        /// </summary>
        public static bool objectValuesEquals(object a, object b)
        {
            if (a.GetType() != b.GetType())
            {
                return false;
            }

            if (typeof(int) == a.GetType())
            {
                return (int)a == (int)b;
            }
            else if (typeof(string) == a.GetType())
            {
                return (string)a == (string)b;
            }
            else if (typeof(string[]) == a.GetType())
            {
                return StringArrayEqual((string[])a, (string[])b);
            }
            // Other types compare by value, so equal boxed values of other types compare true.
            return a.Equals(b);
        }

        /// <summary>
        /// Maps one hex digit of either case to 0 through 15, e.g. 'c' and 'C' both give 12; any
        /// other character throws.
        /// </summary>
        private int numFromHex(char b)
        {

            if ((b >= '0') && (b <= '9'))
            {
                return b - '0';
            }

            if ((b >= 'a') && (b <= 'f'))
            {
                return b + 10 - 'a';
            }
            if ((b >= 'A') && (b <= 'F'))
            {
                return b + 10 - 'A';
            }
            throw new Exception("Can't convert");
        }
        /// <summary>
        /// Text starting with lowercase "0x" is parsed as hex of up to 8 digits, and its bits are
        /// read as an int, so "0xFFFFFFFF" gives -1 and a bare "0x" gives 0. All other text goes to
        /// tryIntFromText, so "0X10" fails. On failure num is 0.
        /// </summary>
        public static bool tryIntFromHexOrIntText(string text, out int num)
        {
            //Hexadezimal
            if (text.StartsWith("0x"))
            {
                uint result;
                if (tryHexToUint32(text, out result))
                {
                    // The unchecked cast turns values above int.MaxValue negative, e.g. 0x80000000
                    // becomes int.MinValue.
                    num = (int)result;
                    return true;
                }
                num = 0;
                return false;
            }
            //Dezimal
            if (tryIntFromText(text, out num))
            {
                return true;
            }
            num = 0;
            return false;
        }
        /// <summary>
        /// Signed parsing is tried first, with uint as the fallback, so "4294967295" succeeds and
        /// gives -1 through the cast. Non-numeric text, or text outside both ranges, gives false
        /// with num set to 0.
        /// </summary>
        public static bool tryIntFromText(string text, out int num)
        {
            if (int.TryParse(text, out num))
            {
                return true;
            }

            uint unsignedNum;
            if (uint.TryParse(text, out unsignedNum))
            {
                num = (int)unsignedNum;
                return true;
            }

            num = 0;
            return false;
        }
        /// <summary>
        /// Throwing variant of tryIntFromText with the same signed-then-unsigned rules.
        /// </summary>
        public static int intFromText(string text)
        {
            int num;
            if (!tryIntFromText(text, out num))
            {
                throw new Exception("Can't convert");
            }
            else
            {
                return num;
            }
        }



        /// <summary>
        /// Throwing counterpart of tryHexToUint32. The "0x" prefix is optional in either case
        /// because the text is lowercased first, and at most 8 digits are allowed. Example: "0x1A"
        /// gives (1 &lt;&lt; 4) + 10 = 26, and an empty string gives 0.
        /// </summary>
        public static UInt32 UintFromHex(string text)
        {
            UInt32 result = 0;
            // The 10-character limit covers "0x" plus 8 digits; more than 8 digits are refused
            // below.
            if (text.Length > 10)
            {
                throw new Exception("Can't convert");
            }
            text = text.ToLower();

            if (text.StartsWith("0x"))
            {
                text = text.Substring(2);
            }
            if (text.Length > 8)
            {
                throw new Exception("Can't convert");
            }

            foreach (char current in text)
            {
                if ((current >= '0') && (current <= '9'))
                {
                    // Each digit shifts the earlier ones up by four bits, so the first digit ends
                    // up most significant.
                    result = (uint)((result << 4) + (current - '0'));
                }
                else
                    if ((current >= 'a') && (current <= 'f'))
                {
                    result = (uint)((result << 4) + (current + 10 - 'a'));
                }
                else
                {
                    throw new Exception("Can't convert");
                }
            }

            return result;
        }

        /// <summary>
        /// Parses like UintFromHex but reports failure with false instead of throwing. On false,
        /// result keeps the digits read before the bad character, e.g. "0x1g" leaves 1.
        /// </summary>
        public static bool tryHexToUint32(string text, out UInt32 result)
        {
            result = 0;
            if (text.Length > 10)
            {
                return false;
            }
            text = text.ToLower();

            if (text.StartsWith("0x"))
            {
                text = text.Substring(2);
            }
            if (text.Length > 8)
            {
                return false;
            }

            foreach (char current in text)
            {
                if ((current >= '0') && (current <= '9'))
                {
                    result = (uint)((result << 4) + (current - '0'));
                }
                else
                    if ((current >= 'a') && (current <= 'f'))
                    {
                        result = (uint)((result << 4) + (current + 10 - 'a'));
                    }
                    else
                    {
                        return false;
                    }
            }

            return true;
        }
    }





}
