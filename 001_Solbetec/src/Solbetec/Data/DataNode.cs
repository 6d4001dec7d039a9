/*
 * Represents one node of a tree addressed by DN. Child nodes sit in childs, keyed by their
 * relative name (rDN), attributes sit in entries, and a State marks what a save must do. The full
 * name is built on demand by walking parent links and joining rDNs with the DataProvider's
 * dnSeperator, highest part right or left as dnHighPartRight says; the _old_ fields keep the
 * earlier name, which getOldFdn joins the same way. Constructors wire a child into its parent's
 * dictionary and copy the parent's provider, and delete, deleteChild and rename keep the
 * dictionaries in step with the states. The mapData overloads read typed attribute values into
 * caller variables, fall back to defaults, and log each read when a Log is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RenriLix;


namespace Solbetec.Data
{
    public class DataNode : ICloneable
    {
        public enum State
        {
            _UNMODIFIED,
            _MODIFIED,
            _NEW,
            _DELETE,
            _TEMP,
            _DEFAULT
        }

        /// <summary>
        /// Keyed by each child's rDN; rename and delete update the key along with the child.
        /// </summary>
        public Dictionary<string, DataNode> childs;
        /// <summary>
        /// Children marked _DELETE that deleteChild has taken out of childs and now keeps here.
        /// </summary>
        public List<DataNode> deleteChilds;
        public List<DataAttribute> entries;
        public bool subChildsFetched;

        public DataNode parent;

        public DataProvider dp;
        public State state;
        public uint flags;

        /// <summary>
        /// Optional; when null, mapData reads without logging. No constructor sets it or copies it
        /// to children.
        /// </summary>
        public Log log;

        private string _baseDN;
        public string _rDN;

        private string _old_baseDN;
        public string _old_rDN;
        public override string ToString()
        {
            return getFdn();
        }

        #region Constructors

        public DataNode(string baseDN, string rDN)
            : this(baseDN, rDN, 0)
        {
        }

        /// <summary>
        /// Base constructor: no parent or provider, state _UNMODIFIED, and the _old_ name fields
        /// equal the current ones.
        /// </summary>
        public DataNode(string baseDN, string rDN, uint flags)
        {
            this.flags = flags;
            this._baseDN = baseDN;
            this._old_baseDN = baseDN;
            this._rDN = rDN;
            this._old_rDN = rDN;
            this.childs = new Dictionary<string, DataNode>();
            this.entries = new List<DataAttribute>();
            this.parent = null;
            this.dp = null;
            this.state = State._UNMODIFIED;
            this.deleteChilds = new List<DataNode>();
        }

        /// <summary>
        /// With dnHighPartRight, the first part becomes the rDN and the rest the base DN; e.g.
        /// "cn=a,dc=b,dc=c" with separator "," gives rDN "cn=a" and base "dc=b,dc=c". Otherwise the
        /// last part is the rDN.
        /// </summary>
        public DataNode(String fullDN, DataProvider dp)
            : this(fullDN, "")
        {
            this.dp = dp;
            char[] seperator = dp.dnSeperator.ToCharArray();
            // Split takes each separator character on its own, while rejoining below uses the
            // whole separator string; an empty separator makes fullDN the rDN with an empty base.
            string[] nodes = seperator.Length > 0 ? fullDN.Split(seperator) : new string[] { fullDN };

            string baseDN = "";
            if (dp.dnHighPartRight)
            {
                this._rDN = nodes[0];
                for (int i = 1; i < nodes.Length; i++)
                {
                    if (baseDN.Length > 0)
                    {
                        baseDN += dp.dnSeperator + nodes[i];
                    }
                    else
                    {
                        baseDN = nodes[i];
                    }
                }
            }
            else
            {
                this._rDN = nodes[nodes.Length - 1];
                for (int i = 0; i < nodes.Length - 1; i++)
                {
                    if (baseDN.Length > 0)
                    {
                        baseDN += dp.dnSeperator + nodes[i];
                    }
                    else
                    {
                        baseDN = nodes[i];
                    }
                }
            }

            this._baseDN = baseDN;
            this._old_baseDN = baseDN;
            this._old_rDN = this._rDN;
        }

        public DataNode(string rDN, DataNode parent)
            : this(parent, rDN)
        {
        }

        /// <summary>
        /// Adding to parent.childs throws if the parent already has a child with this rDN.
        /// </summary>
        public DataNode(DataNode parent, string rDN, uint flags)
            : this((string)null, rDN)
        {
            this.parent = parent;
            this.flags = flags;
            if (parent != null)
            {
                this.dp = parent.dp;
                parent.childs.Add(rDN, this);
            }
        }

        public DataNode(DataNode parent, string rDN)
            : this(parent, rDN, 0)
        {
        }

        #endregion

        #region DataNode Functionality

        /// <summary>
        /// fills the string with its content; throws if the attribute does not exist
        /// </summary>
        public void mapData(string attributeName, ref string target)
        {
            this.mapData(attributeName, ref target, "", false);
        }

        public void mapData(string attributeName, ref string target, string defaultValue)
        {
            this.mapData(attributeName, ref target, defaultValue, true);
        }

        /// <summary>
        /// Reads the first entry with this exact name. A missing entry gives defaultValue only when
        /// allowDefault is set and throws otherwise, so the one-argument overload requires the
        /// attribute. The cast to string throws for values of other types.
        /// </summary>
        public void mapData(string attributeName, ref string target, string defaultValue, bool allowDefault)
        {
            DataAttribute attrib = getEntryByName(attributeName);
            bool hasDefault = false;
            if (attrib == null)
            {
                if (allowDefault)
                {
                    target = defaultValue;
                    hasDefault = true;
                }
                else
                {
                    throw new Exception("attribute not found");
                }
            }
            else
            {
                target = (string)attrib.value;
            }
            if (this.log != null)
            {
                this.log.send(Log.LogLevel.VERBOSE, "'{0}\\{1}' = {2}'{3}'",
                    this.getFdn(), attributeName,
                    (hasDefault ? "DEFAULT:" : ""),
                    target);
            }
        }

        public void mapData(string attributeName, ref string[] target)
        {
            this.mapData(attributeName, ref target, new string[0], false);
        }

        public void mapData(string attributeName, ref string[] target, string[] defaultValue)
        {
            this.mapData(attributeName, ref target, defaultValue, true);
        }
        /// <summary>
        /// A plain string value is wrapped in a one-element array; any other value is cast to
        /// string[], which throws for other types.
        /// </summary>
        public void mapData(string attributeName, ref string[] target, string[] defaultValue, bool allowDefault)
        {
            DataAttribute attrib = getEntryByName(attributeName);
            bool hasDefault = false;
            if (attrib == null)
            {
                if (allowDefault)
                {
                    target = defaultValue;
                    hasDefault = true;
                }
                else
                {
                    throw new Exception("attribute not found");
                }
            }
            else
            {
                // attributeName is always a string, so this tests whether the stored value is a
                // string.
                if (attrib.value.GetType() == attributeName.GetType())
                {
                    target = new string[] { (string)attrib.value };
                }
                else
                {
                    target = (string[])attrib.value;
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (string s in target)
            {
                sb.AppendFormat("{0}, ", s);
            }
            if (this.log != null)
            {
                this.log.send(Log.LogLevel.VERBOSE, "'{0}\\{1}' = {2}'{3}'",
                        this.getFdn(), attributeName,
                        (hasDefault ? "DEFAULT:" : ""),
                        sb.ToString().TrimEnd(", ".ToCharArray()));
            }
        }

        public void mapData(string attributeName, ref uint target)
        {
            this.mapData(attributeName, ref target, 0, false);
        }

        public void mapData(string attributeName, ref uint target, uint defaultValue)
        {
            this.mapData(attributeName, ref target, defaultValue, true);
        }

        /// <summary>
        /// The stored value must be a boxed int. It is unboxed as int and reinterpreted, so -1
        /// gives 4294967295, and the log shows decimal and hex, e.g. 26 (0x1A).
        /// </summary>
        public void mapData(string attributeName, ref uint target, uint defaultValue, bool allowDefault)
        {
            DataAttribute attrib = getEntryByName(attributeName);
            bool hasDefault = false;
            if (attrib == null)
            {
                if (allowDefault)
                {
                    target = defaultValue;
                    hasDefault = true;
                }
                else
                {
                    throw new Exception("attribute not found");
                }
            }
            else
            {
                target = (uint)(int)attrib.value;
            }
            if (this.log != null)
            {
                this.log.send(Log.LogLevel.VERBOSE, "'{0}\\{1}' = {2}{3} (0x{3:X})",
                    this.getFdn(), attributeName,
                    (hasDefault ? "DEFAULT:" : ""),
                    target);
            }
        }

        /// <summary>
        /// Throws if the parent already has a child with this rDN. The node keeps its own _baseDN,
        /// which getFdn ignores while a parent is set.
        /// </summary>
        public void setParent(DataNode parentDN)
        {
            this.dp = parentDN.dp;
            this.parent = parentDN;
            parentDN.childs.Add(this._rDN, this);
        }

        /// <summary>
        /// Copies the parent's current full name into _baseDN and _old_baseDN before detaching, so
        /// getFdn returns the same string afterwards. Requires a parent.
        /// </summary>
        public void unlinkFromParent()
        {
            this._baseDN = this.parent.getFdn();
            this._old_baseDN = this._baseDN;

            this.parent.childs.Remove(this._rDN);
            this.parent = null;
        }

        public string getRootRDN()
        {
            if (this.parent != null)
            {
                return this.parent.getRootRDN();
            }
            return this._rDN;
        }

        /// <summary>
        /// Recursion stops at the node without a parent, whose _baseDN supplies the rest. With
        /// separator "," and dnHighPartRight, child "cn=a" under root "dc=b" with base "dc=c" gives
        /// "cn=a,dc=b,dc=c". dp must be set on every node along the way.
        /// </summary>
        public string getFdn()
        {
            if (this.parent != null)
            {
                return this.dp.dnHighPartRight ? this._rDN + this.dp.dnSeperator + this.parent.getFdn() : this.parent.getFdn() + this.dp.dnSeperator + this._rDN;
            }
            else
            {
                // A root node with an empty _baseDN gets a separator before (or, with
                // dnHighPartRight, after) its rDN.
                return this.dp.dnHighPartRight ? this._rDN + this.dp.dnSeperator + this._baseDN : this._baseDN + this.dp.dnSeperator + this._rDN;
            }
        }

        public void move(DataNode newParent)
        {
            throw new NotImplementedException("move among different parents not supported yet.");
        }

        /// <summary>
        /// The node is added under the new key before the old key is removed, so a name clash
        /// throws before anything changes. A _NEW node also moves _old_rDN, keeping getOldFdn equal
        /// to getFdn; any other node becomes _MODIFIED and keeps its old name for getOldFdn.
        /// </summary>
        public void rename(string newRDN)
        {
            if (_rDN.Equals(newRDN))
            {
                return;
            }
            string oldRDN = _rDN;
            if (this.parent != null)
            {
                this.parent.childs.Add(newRDN, this);
                this.parent.childs.Remove(oldRDN);
            }
            _rDN = newRDN;
            if (state != State._NEW)
            {
                this.state = State._MODIFIED;
            }
            else
            {
                _old_rDN = _rDN;
            }
        }

        /// <summary>
        /// _NEW and _TEMP nodes are simply removed from the parent, and a _NEW one becomes _TEMP.
        /// Any other state becomes _DELETE and goes through deleteChild, which moves the node into
        /// deleteChilds.
        /// </summary>
        public void delete()
        {
            // unsaved items will just go away
            if (state == State._NEW)
            {
                this.state = State._TEMP;
                if (parent != null)
                {
                    parent.childs.Remove(_rDN);
                }
            }
            else if (state == State._TEMP)
            {
                if (parent != null)
                {
                    parent.childs.Remove(_rDN);
                }
            }
            else
            {
                this.state = State._DELETE;
                if (parent != null)
                {
                    parent.deleteChild(this);
                }
            }

        }

        /// <summary>
        /// Given a child not yet _DELETE, this hands off to child.delete, which calls back here
        /// once the state is _DELETE; _NEW and _TEMP children never reach deleteChilds.
        /// </summary>
        public void deleteChild(DataNode child)
        {
            if (child.state != State._DELETE)
            {
                child.delete();
                return;
            }
            childs.Remove(child.getRdn());
            if (this.deleteChilds == null)
            {
                this.deleteChilds = new List<DataNode>();
            }
            deleteChilds.Add(child);
        }

        public string getOldFdn()
        {
            if (this.parent != null)
            {
                return this.dp.dnHighPartRight ? this._old_rDN + this.dp.dnSeperator + this.parent.getOldFdn() : this.parent.getOldFdn() + this.dp.dnSeperator + this._old_rDN;
            }
            else
            {
                return this.dp.dnHighPartRight ? this._old_rDN + this.dp.dnSeperator + this._old_baseDN : this._old_baseDN + this.dp.dnSeperator + this._old_rDN;
            }
        }

        public string getRdn()
        {
            return _rDN;
        }

        public string getOldRdn()
        {
            return _old_rDN;
        }

        /// <summary>
        /// Shallow copy: the clone shares childs, entries, deleteChilds, parent and dp with the
        /// original and is not added to the parent.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Add(Attribute) to Node
        /// </summary>
        public DataAttribute addEntry(DataAttribute da)
        {
            if (da.containingDataNode == null)
            {
                da.containingDataNode = this;
            }
            this.entries.Add(da);
            return da;
        }

        public DataAttribute[] getEntriesByName(string name)
        {
            List<DataAttribute> items = new List<DataAttribute>();
            foreach (DataAttribute da in this.entries)
            {
                if (da.name == name)
                {
                    items.Add(da);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Case-sensitive prefix match; an empty name returns every entry.
        /// </summary>
        public DataAttribute[] getEntriesStartingWithName(string name)
        {
            List<DataAttribute> items = new List<DataAttribute>();
            foreach (DataAttribute da in this.entries)
            {
                if (da.name.StartsWith(name))
                {
                    items.Add(da);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Record the node path and name of the latest failed lookup; being static, they are shared
        /// across all nodes.
        /// </summary>
        public static string lastNullAccessFDN = "";
        public static string lastNullAccessName = "";

        public DataAttribute getEntryByName(string name)
        {
            foreach (DataAttribute da in this.entries)
            {
                if (da.name == name)
                {
                    return da;
                }
            }
            // getFdn on this failure path needs dp to be set, even though the lookup itself
            // doesn't use it.
            lastNullAccessFDN = this.getFdn();
            lastNullAccessName = name;
            return null;
        }

        public DataAttribute getEntryByName(string name, bool ignoreCase)
        {
            if (ignoreCase)
            {
                foreach (DataAttribute da in this.entries)
                {
                    if (string.Compare(da.name, name, true) == 0) // 0 == "are equal"
                    {
                        return da;
                    }
                }
                lastNullAccessFDN = this.getFdn();
                lastNullAccessName = name;
                return null;
            }
            else
            {
                return getEntryByName(name);
            }
        }


        /// <summary>
        /// The catch turns exceptions, such as one thrown by getFdn on the failure path, into a
        /// false result.
        /// </summary>
        public bool tryGetEntryByName(string name, out IDataAttribute da)
        {
            try
            {
                da = getEntryByName(name);
                if (da == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                da = null;
                return false;
            }
        }

        public bool tryGetEntryByName(string name, out DataAttribute da)
        {
            try
            {
                da = getEntryByName(name);
                if (da == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                da = null;
                return false;
            }
        }

        #endregion DataNode Functionality

    }
}
