/*
 * Builds a tree of device settings from dotted keys, stores each leaf's parsed capability
 * description and its current value, and lets callers read or change a value by its dotted path.
 * FillTreeCapabilities has to run first: AddNode splits each key on dots, FindOrAddBranch walks or
 * creates the nodes along the path, and SetCapabilities parses the space-separated parameter text
 * into the leaf's s_Capabilities. FillTreeSettings and UpdateLeafSetting then only change leaves
 * that already exist, while GetLeafSetting walks the same path to read a value. CloneNode copies a
 * subtree node by node, and ClearTree empties the child lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DordaNex
{
    /// <summary>
    /// A node acts as the root, a branch or a leaf. The root keeps NodeType.Empty until
    /// FillTreeCapabilities gives it at least one child.
    /// </summary>
    public class DeviceSettingsTreeNode
    {
        public enum LeafAccess : int
        {
            R_O,
            R_W,
            W_O,
            Empty
        }

        public enum LeafAccessLevel : int
        {
            Public,
            Operator,
            Private,
            Admin,
            Empty
        }

        public enum LeafRadix : int
        {
            Decimal,
            Hexadecimal,
            Octal,
            Binary,
            Empty
        }

        public enum LeafType : int
        {
            Enum,
            Int,
            String,
            Real,
            Empty
        }

        public enum NodeType : int
        {
            Branch,
            Leaf,
            Empty
        }

        /// <summary>
        /// Filled by SetCapabilities. MinRange and MaxRange are set when Type is Int, and RMinRange
        /// and RMaxRange otherwise. EnumList stays null unless a Range="..." parameter was seen.
        /// </summary>
        public struct s_Capabilities
        {
            public LeafRadix Radix;
            public LeafAccessLevel ReadAccessLevel;
            public LeafAccessLevel WriteAccessLevel;
            public LeafType Type;
            public LeafAccess Access;
            public List<string> EnumList;
            public long MinRange;
            public long MaxRange;
            public double RMinRange;
            public double RMaxRange;
            public int MinLength;
            public int MaxLength;
            public string Unit;
        }

        protected string m_nodeName;
        /// <summary>
        /// Stays null until the first child is added, so every walk over it must allow for null.
        /// </summary>
        protected List<DeviceSettingsTreeNode> m_children;
        protected NodeType m_whatAmI = NodeType.Empty;
        protected s_Capabilities m_capabilities;
        protected string m_setting;
        /// <summary>
        /// Holds the full dotted key; AddLeaf sets it, so branches leave it null.
        /// </summary>
        protected string m_treeKey;
        public NodeType WhatAmI
        {
            get { return m_whatAmI; }
        }

        public string TreeKey
        {
            get { return m_treeKey; }
        }

        public List<DeviceSettingsTreeNode> Children
        {
            get { return m_children; }
        }

        public string NodeName
        {
            get { return m_nodeName; }
        }

        public string Setting
        {
            get { return m_setting; }
            set { m_setting = value; }
        }

        public s_Capabilities Capabilities
        {
            get { return m_capabilities; }
        }

        /// <summary>
        /// Each key is a dotted path and each value is a list of Name=Value parameters. For
        /// example, "Net.Ip" with "Type=String Access=R/W" creates branch "Net" holding leaf "Ip".
        /// An empty dictionary leaves the root Empty. A node first added as a leaf keeps Leaf type
        /// even if a later key adds children under it.
        /// </summary>
        public void FillTreeCapabilities(Dictionary<string, string> CapabsDict)
        {
            foreach (var pair in CapabsDict)
            {
                AddNode(pair.Key, pair.Value, this);
            }
            if ((m_children != null) && (m_children.Count > 0))
            {
                m_whatAmI = NodeType.Branch;
            }
        }

        public string GetLeafSetting(string LeafKey)
        {
            bool found = true;
            string rval = "";

            var currentNode = this;
            // An empty LeafKey yields one empty segment, which matches only a child with an empty
            // name.
            string[] Keys = LeafKey.Split('.');
            foreach (string key in Keys)
            {
                // Once a segment misses, the remaining segments are skipped, although the loop
                // still runs over them.
                if (found)
                {
                    DeviceSettingsTreeNode foundFork = null;
                    // The inner loop does not stop at the first match, so if two children share a
                    // name the last one wins.
                    foreach (var child in currentNode.m_children ?? Enumerable.Empty<DeviceSettingsTreeNode>())
                    {
                        if (child.NodeName == key)
                        {
                            foundFork = child;
                        }
                    }
                    if (foundFork != null)
                    {
                        currentNode = foundFork;
                    }
                    else
                    {
                        found = false;
                    }
                }
            }
            // The path must end on a leaf. "Net" alone returns "" because that node is a Branch,
            // and a missing segment also returns "".
            if (found && (currentNode.WhatAmI == NodeType.Leaf))
            {
                // A leaf that was never given a setting still has a null m_setting, so null is
                // returned here rather than "".
                rval = currentNode.m_setting;
            }
            else
            {
                rval = "";
            }

            return rval;
        }

        /// <summary>
        /// Uses the same walk as GetLeafSetting. The value is stored exactly as given; capabilities
        /// are not checked. Returns true only when the path ends on a leaf.
        /// </summary>
        public bool UpdateLeafSetting(string LeafKey, string Setting)
        {
            bool found = true;

            var currentNode = this;
            string[] Keys = LeafKey.Split('.');
            foreach (string key in Keys)
            {
                if (found)
                {
                    DeviceSettingsTreeNode foundFork = null;
                    foreach (var child in currentNode.m_children ?? Enumerable.Empty<DeviceSettingsTreeNode>())
                    {
                        if (child.NodeName == key)
                        {
                            foundFork = child;
                        }
                    }
                    if (foundFork != null)
                    {
                        currentNode = foundFork;
                    }
                    else
                    {
                        found = false;
                    }
                }
            }
            if (found && (currentNode.WhatAmI == NodeType.Leaf))
            {
                currentNode.m_setting = Setting;
            }
            else
            {
                found = false;
            }
            return found;
        }
		/// <summary>
		/// The result of each update is discarded, so keys that do not name an existing leaf are
		/// dropped silently. The leaves must already have been built by FillTreeCapabilities.
		/// </summary>
		public void FillTreeSettings(Dictionary<string, string> SettingsDict)
		{
			foreach (var pair in SettingsDict)
			{
				this.UpdateLeafSetting(pair.Key, pair.Value);
			}
		}
        /// <summary>
        /// Only the child lists are emptied. The root keeps its name, type and capabilities, so it
        /// can still report Branch with no children.
        /// </summary>
        public void ClearTree()
        {
            ClearNode(this);
        }


        /// <summary>
        /// Resets every enum to Empty and every number to zero so a leaf declared again carries no
        /// stale values. The new struct leaves EnumList null.
        /// </summary>
        protected void InitCapabilities(DeviceSettingsTreeNode node)
        {
            node.m_capabilities = new s_Capabilities();
            node.m_capabilities.Radix = DeviceSettingsTreeNode.LeafRadix.Empty;
            node.m_capabilities.ReadAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Empty;
            node.m_capabilities.WriteAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Empty;
            node.m_capabilities.Unit = "";
            node.m_capabilities.Type = DeviceSettingsTreeNode.LeafType.Empty;
            node.m_capabilities.Access = DeviceSettingsTreeNode.LeafAccess.Empty;
            node.m_capabilities.MaxLength = 0;
            node.m_capabilities.MinLength = 0;
            node.m_capabilities.MaxRange = 0;
            node.m_capabilities.MinRange = 0;
            node.m_capabilities.RMaxRange = 0;
            node.m_capabilities.RMinRange = 0;
        }

        /// <summary>
        /// Scalar fields are copied directly. The capabilities struct is copied by value, but its
        /// EnumList reference is shared with the source node. Children are rebuilt only when the
        /// source is a Branch with a non-empty list, so the children of a root that is still Empty,
        /// or of a leaf, are not copied.
        /// </summary>
        public void CloneNode(DeviceSettingsTreeNode node)
        {
            this.m_nodeName = node.NodeName;
            this.m_capabilities = node.Capabilities;
            this.m_whatAmI = node.WhatAmI;
            this.m_setting = node.Setting;
            this.m_treeKey = node.TreeKey;
            if ((node.WhatAmI == NodeType.Branch) && (node.Children != null) 
                                                  && (node.Children.Count > 0))
            {
                this.m_children = new List<DeviceSettingsTreeNode>();
                foreach (var child in node.Children)
                {
                    // Each child gets a new node and is then cloned recursively, so the copy holds
                    // separate node objects.
                    m_children.Add(new DeviceSettingsTreeNode());
                    m_children.Last().CloneNode(child);
                }
            }
        }

        private void ClearNode(DeviceSettingsTreeNode node)
        {
            if ((node.m_children != null) && (node.m_children.Count > 0))
            {
                foreach (var child in node.m_children)
                {
                    ClearNode(child);
                }
                node.m_children.Clear();
            }
        }
        /// <summary>
        /// Every segment except the last becomes a branch, and the last becomes the leaf. For
        /// "A.B.C", A and B go through FindOrAddBranch and C through AddLeaf. The value is split on
        /// single spaces, so quoted text that contains spaces arrives in several tokens.
        /// </summary>
        private void AddNode(string key, string val, DeviceSettingsTreeNode Trunk)
        {
            var keyLevels = key.Split('.');
            var currentTrunk = Trunk;
            for (int i = 0; i < keyLevels.Length; i++)
            {
                if (i == keyLevels.Length - 1)
                {
                    var valParams = val.Split(' ');
                    // currentTrunk was moved down by the earlier branch steps, so the leaf is
                    // attached to the deepest branch.
                    AddLeaf(keyLevels[i], ref currentTrunk, valParams, key);
                }
                else
                {
                    FindOrAddBranch(keyLevels[i], ref currentTrunk);
                }
            }
        }
        /// <summary>
        /// The ref parent is moved to the matching or newly created child, so each call moves the
        /// caller's cursor one level down. Names are compared with exact, case-sensitive equality.
        /// </summary>
        private void FindOrAddBranch(string nodeName, ref DeviceSettingsTreeNode parent)
        {
            if (parent.m_children != null)
            {
                foreach (var child in parent.m_children)
                {
                    if (child.m_nodeName.Equals(nodeName))
                    {
                        parent = child;
                        return;
                    }
                }
            }
            else
            {
                parent.m_children = new List<DeviceSettingsTreeNode>();
            }
            // A new node starts as a Branch. Its capabilities are left at struct defaults, and
            // AddLeaf overwrites its type when the node is the last segment.
            parent.m_children.Add(new DeviceSettingsTreeNode() { m_nodeName = nodeName, m_whatAmI = NodeType.Branch });
            parent = parent.m_children[parent.m_children.Count - 1];
        }

        /// <summary>
        /// An existing node with the same name is reused and turned into a leaf. Its capabilities
        /// are reset and reparsed, and any children it has are kept.
        /// </summary>
        private void AddLeaf(string nodeName, ref DeviceSettingsTreeNode parent, string[] paramIn, string treeKey)
        {
            FindOrAddBranch(nodeName, ref parent);
            SetCapabilities(paramIn, parent);
            parent.m_whatAmI = NodeType.Leaf;
            parent.m_treeKey = treeKey;
        }

        /// <summary>
        /// Parameters are recognised by substring Contains, and the else-if order decides which
        /// branch a token hits. "RangeMin=5" does not contain "Range=", so it falls through to its
        /// own branch. Unrecognised tokens are ignored.
        /// </summary>
        private void SetCapabilities(string[] paramIn, DeviceSettingsTreeNode node)
        {
            InitCapabilities(node);
            // isOpen means a quoted Range value has been split across tokens. For example,
            // Range="Low speed,High" arrives as Range="Low and speed,High". The first token fails
            // the regex, so it opens the value. The second token contains a quote, so it closes it
            // and the joined text goes to FillEnums.
            bool isOpen = false;
            var multiValue = new StringBuilder("");
            foreach (var param in paramIn)
            {
                if (!isOpen)
                {
                    if (param.Contains("Type="))
                    {
                        if (param.Contains("Enum"))
                        {
                            node.m_capabilities.Type = LeafType.Enum;
                        }
                        else if (param.Contains("Integer"))
                        {
                            node.m_capabilities.Type = LeafType.Int;
                        }
                        else if (param.Contains("Real"))
                        {
                            node.m_capabilities.Type = LeafType.Real;
                        }
                        else if (param.Contains("String"))
                        {
                            node.m_capabilities.Type = LeafType.String;
                        }
                    }
                    else if (param.Contains("Access="))
                    {
                        // These are separate ifs, not else-ifs, so when a token contains several
                        // markers the later check wins, with R/W taking precedence.
                        if (param.Contains("W/O"))
                        {
                            node.m_capabilities.Access = LeafAccess.W_O;
                        }
                        if (param.Contains("R/O"))
                        {
                            node.m_capabilities.Access = LeafAccess.R_O;
                        }
                        if (param.Contains("R/W"))
                        {
                            node.m_capabilities.Access = LeafAccess.R_W;
                        }
                    }
                    else if (param.Contains("Radix="))
                    {
                        // Only Decimal is recognised; any other radix leaves Empty.
                        if (param.Contains("Decimal"))
                        {
                            node.m_capabilities.Radix = LeafRadix.Decimal;
                        }
                        else
                        {
                            node.m_capabilities.Radix = LeafRadix.Empty;
                        }
                    }
                    else if (param.Contains("ReadAccessLevel"))
                    {
                        if (param.Contains("Operator"))
                        {
                            node.m_capabilities.ReadAccessLevel = LeafAccessLevel.Operator;
                        }
                        else if (param.Contains("Public"))
                        {
                            node.m_capabilities.ReadAccessLevel = LeafAccessLevel.Public;
                        }
                        else if (param.Contains("Admin"))
                        {
                            node.m_capabilities.ReadAccessLevel = LeafAccessLevel.Admin;
                        }
                        else if (param.Contains("Private"))
                        {
                            node.m_capabilities.ReadAccessLevel = LeafAccessLevel.Private;
                        }
                    }
                    else if (param.Contains("WriteAccessLevel"))
                    {
                        if (param.Contains("Operator"))
                        {
                            node.m_capabilities.WriteAccessLevel = LeafAccessLevel.Operator;
                        }
                        else if (param.Contains("Public"))
                        {
                            node.m_capabilities.WriteAccessLevel = LeafAccessLevel.Public;
                        }
                        else if (param.Contains("Admin"))
                        {
                            node.m_capabilities.WriteAccessLevel = LeafAccessLevel.Admin;
                        }
                        else if (param.Contains("Private"))
                        {
                            node.m_capabilities.WriteAccessLevel = LeafAccessLevel.Private;
                        }
                    }
                    else if (param.Contains("MinLength="))
                    {
                        // The number after the first '=' is parsed. A non-numeric value makes
                        // int.Parse throw a FormatException, which propagates out of
                        // FillTreeCapabilities.
                        var strArr = param.Split('=');
                        node.m_capabilities.MinLength = int.Parse(strArr[1]);
                    }
                    else if (param.Contains("MaxLength="))
                    {
                        var strArr = param.Split('=');
                        node.m_capabilities.MaxLength = int.Parse(strArr[1]);
                    }
                    else if (param.Contains("Range="))
                    {
                        var rg = new Regex("Range=\".*\"");
                        if (!rg.IsMatch(param))
                        {
                            multiValue.Append(param);
                            isOpen = true;
                        }
                        else
                        {
                            FillEnums(param, node);
                        }
                    }
                    else if (param.Contains("RangeMin="))
                    {
                        var strArr = param.Split('=');
                        // The choice depends on whether a Type= token has already been seen.
                        // "Type=Integer RangeMin=0" fills MinRange, but "RangeMin=0 Type=Integer"
                        // fills RMinRange instead. The invariant culture means "1.5" is always
                        // read with a dot.
                        if (node.m_capabilities.Type == LeafType.Int)
                        {
                            node.m_capabilities.MinRange = long.Parse(strArr[1]);
                        }
                        else
                        {
                            node.m_capabilities.RMinRange = double.Parse(strArr[1], CultureInfo.InvariantCulture);
                        }
                    }
                    else if (param.Contains("RangeMax="))
                    {
                        var strArr = param.Split('=');
                        if (node.m_capabilities.Type == LeafType.Int)
                        {
                            node.m_capabilities.MaxRange = long.Parse(strArr[1]);
                        }
                        else
                        {
                            node.m_capabilities.RMaxRange = double.Parse(strArr[1], CultureInfo.InvariantCulture);
                        }
                    }
                    else if (param.Contains("Unit="))
                    {
                        var strArr = param.Split('=');
                        // Only this one token is used. Unit="m s" is split on the space, so only
                        // Unit="m is seen here and the unit becomes m.
                        node.m_capabilities.Unit = strArr[1].Trim('"');
                    }
                }
                else
                {
                    multiValue.Append(" ");
                    multiValue.Append(param);
                    // Any token containing a double quote closes the value, including one that
                    // only opens a new quote.
                    if (param.Contains('"'))
                    {
                        isOpen = false;
                        FillEnums(multiValue.ToString(), node);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier EnumList. The Range=" prefix and trailing quotes are stripped, and
        /// the rest is split on commas without trimming, so "a, b" gives "a" and " b". An empty
        /// Range="" gives a single empty element.
        /// </summary>
        private void FillEnums(string enumContents, DeviceSettingsTreeNode node)
        {
            node.m_capabilities.EnumList = new List<string>();
            enumContents = enumContents.Replace("Range=\"", "");
            enumContents = enumContents.TrimEnd('"');
            var arr = enumContents.Split(',');
            foreach (var elem in arr)
            {
                node.m_capabilities.EnumList.Add(elem);
            }
        }

    }
}
