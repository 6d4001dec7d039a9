using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Solbetec.Data
{
    /// <summary>
    /// A Simple DataProvider that handles textfiles containing data lines.
    /// The textfiles format is:
    /// Comments are lines that begin with # like:
    /// # This is a comment
    /// Attributes are lines containing values seperated by =, where the first value
    /// is the name of the attribute and the second value is the value of the attribute, i.e.:
    /// Name=Value
    /// If a Name occurres several times, the output value is a String[] containing all 
    /// the value strings.
    /// DataNodes are specified by wrapping the FDN in []:
    /// [DataNode1]
    /// Attribute1=Value1
    /// [DataNode2\DataNode3]
    /// Attribute1=Value1
    /// This is useful if one want to read data from files like "hosts" or similar. 
    /// </summary>
    public class DataProviderTextFile : DataProvider
    {
        string fileName;
        int linePointer;
        string[] fileLines;

        public DataProviderTextFile(string fileName)
        {
            this.fileName = fileName;
            // The whole file is read once, as ASCII. Any other bytes are decoded as '?'.
            fileLines = File.ReadAllLines(this.fileName, Encoding.ASCII);
            // linePointer is shared by all nested search calls. Each level carries on from where
            // the previous level stopped reading.
            linePointer = 0;

            this.dnHighPartRight = false;
            this.dnSeperator = "\\";
        }

        public override DataNode search(string searchBase, SearchScope searchScope, DataNode dnRoot)
        {
            // If not root node is specified, create one (searchBase does not matter then)
            if (dnRoot == null)
            {
                dnRoot = new DataNode(searchBase, this);
                linePointer = 0;
                dnRoot.dp = this;
            }

            string rk_FDN = dnRoot.getFdn();
            // Leading separators are removed so that the node path can be compared with section
            // names, which are written without them.
            for ( ; rk_FDN.StartsWith(dnSeperator) ; rk_FDN = rk_FDN.Substring(dnSeperator.Length)){}
            
            StringBuilder sb=new StringBuilder(256);

            while (linePointer < fileLines.Length)
            {
                sb.Length=0;
                sb.Append(fileLines[linePointer].Trim());
                if (sb.Length==0)
                {
                    linePointer++;
                    continue;
                }
                if (sb[0] == '#')
                {
                    linePointer++;
                    continue;
                }
                // A section starting with "[\" ends the current node and hands control back to the
                // caller. This test reads sb[1], so a line holding only "[" throws.
                if (sb[0] == '[' && sb[1] == '\\')
                {
                    linePointer++;
                    return dnRoot;
                }
                if (sb[0] == '[')
                {
                    // This is a DN section
                    sb.Remove(0, 1); sb.Length=sb.Length-1;
                    DataNode dnAppend = null;
                    linePointer++;
                    // A section outside the current node is left unread for the caller. Moving
                    // linePointer back makes the parent level read the same header again.
                    if ((rk_FDN == "" || sb.ToString().ToLower().StartsWith(rk_FDN.ToLower() + dnSeperator)))
                    {
                        string child_FDN_part = sb.ToString().Substring(rk_FDN.Length);
                        for (; child_FDN_part.StartsWith(dnSeperator) ; child_FDN_part = child_FDN_part.Substring(dnSeperator.Length)) { }
                        
                        // Split fdn -> recursive creation of nodes
                        string[] path = child_FDN_part.Split(new string[] { dnSeperator }, StringSplitOptions.RemoveEmptyEntries);
                        // Each path part is looked up under the previous node first, so a section
                        // that names an existing node adds to it instead of creating a copy.
                        if (!dnRoot.childs.TryGetValue(path[0], out dnAppend))
                        {
                            dnAppend = new DataNode(dnRoot, path[0]);
                        }
                        for (int i = 1; i < path.Length; i++)
                        {
                            DataNode dnParent = dnAppend;
                            if (!dnAppend.childs.TryGetValue(path[i], out dnAppend))
                            {
                                dnAppend = new DataNode(dnParent, path[i]);
                            }
                        }
                    }
                    else
                    {
                        linePointer--; // to give up node
                        return dnRoot;
                    }

                    // Recurse next levels
                    search(dnAppend.getFdn(), searchScope, dnAppend);
                }
                else
                {
                    // This is an Attribute/Value line
                    int pos=-1;
                    for (int i = 0; i < sb.Length; i++)
                    {
                        if (sb[i] == '=')
                        {
                            pos=i;
                            break;
                        }
                    }
                    if (pos == -1)
                    {
                        throw new Exception("Invalid line in file. " + fileName + ":" + (linePointer + 1) + " \n" + sb.ToString());
                    }
                    else
                    {
                        string line = sb.ToString();
                        // The line is split at the first '='. For "a=b=c" the name is "a" and the
                        // value is "b=c".
                        string name = line.Substring(0,pos);pos++;
                        string value = line.Substring(pos,line.Length-pos);
                        DataAttribute da = dnRoot.getEntryByName(name);
                        if (da != null)
                        {
                            string[] options;
                            // A repeated name grows the value into a string array. The first
                            // repeat gives {first, second}, and every later repeat appends one
                            // more element.
                            if (da.value is String[])
                            {
                                options = new String[((String[])da.value).Length + 1];
                                Array.Copy((String[])da.value, options, options.Length - 1);
                                options[options.Length - 1] = value;
                            }
                            else
                            {
                                options = new String[2];
                                options[0] = (string)da.value;
                                options[1] = value;
                            }
                            da.value = options;
                            // The state is kept as unchanged, because a value read from the file
                            // counts as loaded data and not as an edit.
                            da.oldValue = options;
                            da.state = DataAttribute.State._UNMODIFIED;
                        }
                        else
                        {
                            da = new DataAttribute(dnRoot, name, value, DataAttribute.State._UNMODIFIED);
                            dnRoot.addEntry(da);
                        }
                        linePointer++;
                    }
                }
            }

            return dnRoot;
        }

        public override void update(DataNode dn, bool recursive)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
