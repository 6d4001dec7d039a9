using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.Permissions;



namespace Solbetec.Data
{
    /// <summary>
    /// A DataProvider that operates on the Windows Registry.
    /// It can access local and remote machines remote Registry. 
    /// Authentication is taken from the currently logged in Windows User.
    /// </summary>
    public class DataProviderRegistry : DataProvider
    {
        /// <summary>
        /// Access to the Windows Registry.
        /// </summary>
        RegistryKey rk;
        /// <summary>
        /// The Hostname or IP of this DataProvider. 
        /// If set to "." (default) local Registry is accessed, otherwise remote Registry wille be contacted. 
        /// </summary>
        string host = ".";

        /// <summary>
        /// Creates a new DataProviderRegistry that operates on local registry.
        /// </summary>
        public DataProviderRegistry()
        {
            host = ".";

            this.dnSeperator = @"\";
            this.dnHighPartRight = false;
        }
        /// <summary>
        /// Creates a new DataProviderRegistry that operators on the
        /// Windows Registry of the given Host (IP or hostname).
        /// The authentication credentials are taken from the current
        /// environment, e.g. Windows User is used for authentication.
        /// </summary>
        /// <param name="host">Name or IP-Address of remote machine.</param>
        public DataProviderRegistry(string host)
        {
            this.host = host;

            this.dnSeperator = @"\";
            this.dnHighPartRight = false;
        }
        /// <summary>
        /// Searches the directory starting with searchBase with given SearchScope.
        /// </summary>
        /// <param name="searchBase">The Base of the search.</param>
        /// <param name="searchScope">The scope of the search.</param>
        /// <param name="dnRoot">The root DataNode. If dnRoot=null, root node
        /// will be created from data.
        /// If dnRoot is set, searchBase ist not used for accessing the 
        /// directory.</param>
        /// <returns>The root DataNode.</returns>
        public override DataNode search(string searchBase, SearchScope searchScope, DataNode dnRoot)
        {
            // Paths that start with neither "HKLM" nor "HKCR" are opened in the current user hive:
            // "HKCU\Software" reads "Software" there, and any other path reads the hive's root key.
            RegistryHive rh = RegistryHive.CurrentUser;
            string rk_FDN="";
            if (searchBase.StartsWith("HKLM"))
            {
                rh = RegistryHive.LocalMachine;
                // Substring(5) drops the four-letter hive prefix and the separator after it, so
                // "HKLM\Software" becomes "Software". Every later Substring(5) on an FDN relies on
                // this same prefix length.
                rk_FDN = searchBase.Substring(5);
            }
            else if (searchBase.StartsWith("HKCR"))
            {
                rh = RegistryHive.ClassesRoot;
                rk_FDN = searchBase.Substring(5);
            }
            else if (searchBase.StartsWith("HKCU"))
            {
                rk_FDN = searchBase.Substring(5);
            }

            RegistryKey rkShell;
            
            if (this.host==".")
            {
                if (searchBase.StartsWith("HKLM"))
                {
                    rk = Registry.LocalMachine;
                }
                else if (searchBase.StartsWith("HKCR"))
                {
                    rk = Registry.ClassesRoot;
                }
                else
                {
                    rk = Registry.CurrentUser;
                }
            }
            else
            {
                // For a remote host the hive is chosen from rh, which was set above from the same
                // prefix as the local branch.
                rk = RegistryKey.OpenRemoteBaseKey(rh, host);
            }
            rkShell = rk.OpenSubKey(rk_FDN);
            if (rkShell == null)
            {
                // A missing key or a key that cannot be read is reported with the full path. The
                // search cannot continue without rkShell.
                throw new NullReferenceException("Couldn't open registry key \"" + rk.Name + "\\" + rk_FDN + "\"");
            }

            // if DataTree is empty create one
            if (dnRoot == null)
            {
                // The root node's values are read only when no node is passed in. A node passed in
                // keeps the entries it already holds, and only its children are rebuilt.
                dnRoot = new DataNode(searchBase, this);
                dnRoot.dp = this;

                string[] sValueNames = rkShell.GetValueNames();
                foreach (string s in sValueNames)
                {
                    object o = rkShell.GetValue(s);

                    DataAttribute da = new DataAttribute(dnRoot, s, o, DataAttribute.State._UNMODIFIED);
                    dnRoot.entries.Add(da);
                }
            }

            // Fill DataNode based on given RDN
            dnRoot.childs = new Dictionary<string, DataNode>();
            
            string[] subKeyNames = rkShell.GetSubKeyNames();
            foreach (string s in subKeyNames)
            {
                try
                {
                    // A subkey that cannot be opened or read throws inside this try, and the empty
                    // catch then skips it with no entry in childs.
                    RegistryKey rkSub = rkShell.OpenSubKey(s); 
                    DataNode dnChild = new DataNode(s, dnRoot);

                    dnChild.entries = new List<DataAttribute>();
                    dnChild.subChildsFetched = false;

                    string[] sValueNames = rkSub.GetValueNames();
                    foreach (string sValue in sValueNames)
                    {
                        Object o = rkSub.GetValue(sValue);

                        DataAttribute da = new DataAttribute(dnChild, sValue, o, DataAttribute.State._UNMODIFIED);
                        dnChild.entries.Add(da);
                    }
                    rkSub.Close();

                    // Recurse next levels
                    if (searchScope == SearchScope.TwoLevel)
                    {
                        // TwoLevel reads one more level below each child, so three levels are
                        // loaded in total counting the root. OneLevel stops after the children's
                        // values.
                        search(dnChild.getFdn(), SearchScope.OneLevel, dnChild);
                    }
                    else if (searchScope == SearchScope.SubTree)
                    {
                        search(dnChild.getFdn(), searchScope, dnChild);
                    }
                }
                catch
                {
                    // if we got an exception here, we don't have rights to read this 
                    // subtree of registry. So do so.
                }
            }
            dnRoot.subChildsFetched = true;
            // Closing the keys lets a later search read what another process wrote meanwhile.
            rkShell.Close();

            return dnRoot;
        }

        void moveRK(string oldFdn, string newFdn)
        {
            // Registry key names ignore case, so a rename that only changes case is treated as no
            // move at all.
            if (oldFdn.ToLower() == newFdn.ToLower()) return;

            RegistryKey rkSource = rk.OpenSubKey(oldFdn.Substring(5),true);
            // The destination is created and filled before the source tree is deleted. If the copy
            // fails partway, the source key is still there.
            RegistryKey rkDest = rk.CreateSubKey(newFdn.Substring(5));

            recurseCopyKeys(rkSource, rkDest);

            rkDest.Close();
            rkSource.Close();

            // The old tree is deleted only after the copy and only after both handles are closed.
            rk.DeleteSubKeyTree(oldFdn.Substring(5));
        }

        void recurseCopyKeys(RegistryKey rkSource, RegistryKey rkDestination)
        {
            string[] sValueNames = rkSource.GetValueNames();
            foreach (string s in sValueNames)
            {
                // Values keep their kind, and expandable strings are copied unexpanded.
                Object o = rkSource.GetValue(s, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                rkDestination.SetValue(s, o, rkSource.GetValueKind(s));
            }
            string[] sSubKeyNames = rkSource.GetSubKeyNames();
            foreach (string s in sSubKeyNames)
            {
                using (RegistryKey rkSourceSub = rkSource.OpenSubKey(s), rkDestinationSub = rkDestination.CreateSubKey(s))
                {
                    recurseCopyKeys(rkSourceSub, rkDestinationSub);
                }
            }
        }

        void updateDump(DataNode dn, bool recursive)
        {
            if (dn.entries != null)
                foreach (DataAttribute da in dn.entries)
                {
                }
            if (recursive)
            {
                if (dn.childs != null)
                    foreach (DataNode childDn in dn.childs.Values)
                    {
                        updateDump(childDn, true);
                    }
            }
        }

        void updateDelete(DataNode dn, bool recursive)
        {
            // A deleted node removes its whole subtree under its old path, and its children are
            // not visited afterwards.
            if (dn.state == DataNode.State._DELETE)
            {
                try
                {
                    rk.DeleteSubKeyTree(dn.getOldFdn().Substring(5));
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + " DN: " + dn.getFdn(), e);
                }
                return;
            }
            if (dn.entries != null)
            {
                List<DataAttribute> deleteList = new List<DataAttribute>();
                foreach (DataAttribute da in dn.entries)
                {
                    if (da.state == DataAttribute.State._DELETE)
                    {
                        // Values are deleted under the old FDN because renames are applied later,
                        // in updateModified.
                        RegistryKey k = rk.OpenSubKey(dn.getOldFdn().Substring(5),true);
                        k.DeleteValue(da.name);   
                        deleteList.Add(da);
                        k.Close();
                    }
                }
                // Removed entries are collected first and taken out afterwards, because removing
                // from dn.entries while looping over it would throw.
                foreach (DataAttribute da in deleteList)
                {
                    dn.entries.Remove(da);
                }
            }
            if (recursive)
            {
                if (dn.deleteChilds != null)
                {
                    // Deleted child nodes held in deleteChilds are removed from the registry
                    // before the live children are visited. The list is then cleared so a later
                    // update does not delete them again.
                    foreach (DataNode childDn in dn.deleteChilds)
                    {
                        updateDelete(childDn, true);
                    }
                    dn.deleteChilds.Clear();
                }
                if (dn.childs != null)
                {
                    foreach (DataNode childDn in dn.childs.Values)
                    {
                        updateDelete(childDn, true);
                    }
                    // clean deleted
                    List<string> deleteChilds = new List<string>();
                    // Keys are collected before removal, because changing a Dictionary while
                    // looping over its keys throws.
                    foreach (string key in dn.childs.Keys)
                    {
                        if (dn.childs[key].state == DataNode.State._DELETE)
                            deleteChilds.Add(key);
                    }
                    foreach (string rdn in deleteChilds)
                    {
                        dn.childs.Remove(rdn);
                    }
                }
            }
        }

        void updateModified(DataNode dn, bool recursive)
        {
            if (dn.state == DataNode.State._MODIFIED)
            {
                // If the new name is already taken, for example when two sibling keys swap names,
                // the key is first moved to a free temporary name such as "___12345___". The node
                // stays _MODIFIED so that the second pass in update can move it to its real name.
                RegistryKey rkExisting = rk.OpenSubKey(dn.getFdn().Substring(5));
                if (rkExisting != null)
                {
                    rkExisting.Close();
                    // Destination Key already exist
                    Random r = new Random();
                    
                    string rdnBackup = dn._rDN;
                    string tempRDN = "___" + r.Next().ToString() + "___";
                    dn._rDN = tempRDN;
                    // A new random name is drawn until no key with that name exists.
                    while ((rkExisting = rk.OpenSubKey(dn.getFdn().Substring(5))) != null)
                    {
                        rkExisting.Close();
                        tempRDN = "___" + r.Next().ToString() + "___";
                        dn._rDN = tempRDN;
                    }
                    
                    // First create key temporary ,
                    moveRK(dn.getOldFdn(),dn.getFdn());
                    dn._old_rDN = tempRDN;  // the next cycle has to move this key away
                    dn._rDN = rdnBackup;
                    dn.state = DataNode.State._MODIFIED;
                    
                    // Then during the next cycle all nodes that had to be renamed should be absent.
                }
                else
                {
                    moveRK(dn.getOldFdn(),dn.getFdn());
                    dn._old_rDN = dn._rDN;
                    dn.state = DataNode.State._UNMODIFIED;
                    
                }
            }
            if (dn.entries != null)
            {
                foreach (DataAttribute da in dn.entries)
                {
                    if (da.state == DataAttribute.State._MODIFIED)
                    {
                        // Values are written under getOldFdn. When a rename went through, _old_rDN
                        // was already set to the new name. After a temporary move it points to the
                        // temporary key, and the second pass moves the values along with the key.
                        RegistryKey k = rk.OpenSubKey(dn.getOldFdn().Substring(5),true);
                        k.SetValue(da.name, da.value);
                        da.oldValue = da.value;
                        da.state = DataAttribute.State._UNMODIFIED;
                        k.Close();
                    }
                }
            }
            if (recursive)
            {
                if (dn.childs != null)
                {
                    foreach (DataNode childDn in dn.childs.Values)
                    {
                        updateModified(childDn, true);
                    }
                }
            }
        }
        /// <summary>
        /// This function figures out, if there is a DataAttribute wich is New inside
        /// the specified DataNode.
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        bool hasDataNodeSetChildren(DataNode dn)
        {
            // This treats the node as needed in the registry when it, or any temporary descendant,
            // holds a new value. Temporary nodes found on that path are promoted to _NEW, and the
            // method returns at the first match.
            foreach (DataAttribute da in dn.entries)
            {
                if (da.state == DataAttribute.State._NEW)
                {
                    if (dn.state == DataNode.State._TEMP)
                        dn.state = DataNode.State._NEW;
                    return true;
                }
            }
            foreach (DataNode childDn in dn.childs.Values)
            {
                if (childDn.state == DataNode.State._NEW)
                {
                    return true;
                }
                if (childDn.state == DataNode.State._TEMP)
                {
                    if (hasDataNodeSetChildren(childDn))
                    {
                        childDn.state = DataNode.State._NEW;
                        return true;
                    }
                }
            }
            return false;
        }

        void updateAdd(DataNode dn, bool recursive)
        {
            if (dn.state == DataNode.State._NEW)
            {
                RegistryKey k = rk.CreateSubKey(dn.getFdn().Substring(5));
                dn.state = DataNode.State._UNMODIFIED;
                dn._old_rDN = dn._rDN;
                k.Close();
            }
            else if (dn.state == DataNode.State._TEMP && hasDataNodeSetChildren(dn))
            {
                RegistryKey k = rk.CreateSubKey(dn.getFdn().Substring(5));
                dn.state = DataNode.State._UNMODIFIED;
                dn._old_rDN = dn._rDN;
                k.Close();
            }
            if (dn.entries != null)
            {
                foreach (DataAttribute da in dn.entries)
                {
                    if (da.state == DataAttribute.State._NEW)
                    {
                        // The key is opened under the new FDN, because a new node was just created
                        // with getFdn.
                        RegistryKey k = rk.OpenSubKey(dn.getFdn().Substring(5),true);
                        k.SetValue(da.name, da.value);
                        da.state = DataAttribute.State._UNMODIFIED;
                        da.oldValue = da.value;
                        k.Close();
                    }
                }
            }
            if (recursive)
            {
                if (dn.childs != null)
                {
                    foreach (DataNode childDn in dn.childs.Values)
                    {
                        updateAdd(childDn, true);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the directory data starting with the specifed DataNode and according
        /// to the specified recursion.
        /// </summary>
        /// <param name="dn">The starting node</param>
        /// <param name="recursive">True: update whole subtree below dn.</param>
        public override void update(DataNode dn, bool recursive)
        {
            // The order matters. Deletions free key names before renames run, and keys must exist
            // before new values are written into them.
            updateDump(dn, recursive);
            updateDelete(dn, recursive);
            updateModified(dn, recursive);
            // updateModified runs a second time to finish renames that had to be moved to a
            // temporary name in the first pass.
            updateModified(dn, recursive);
            updateAdd(dn, recursive);
        }

    }
}
