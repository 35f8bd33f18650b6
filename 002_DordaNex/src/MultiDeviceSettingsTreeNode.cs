using System.Collections.Generic;
using System.Linq;

namespace DordaNex
{
    /// <summary>
    /// Class to hold the property tree nodes used for cross
    /// configuration of multiple devices
    /// </summary>
    public class MultiDeviceSettingsTreeNode : DeviceSettingsTreeNode
    {
        #region Private data members

        /// <summary>
        /// Number of devices merged into this node so far; zero means the next merge copies instead
        /// of intersecting.
        /// </summary>
        private int m_devicesCount;
        private List<MultiDeviceSettingsTreeNode> m_children;

        #endregion

        #region Public members

        /// <summary>
        /// List of child nodes
        /// </summary>
        public List<MultiDeviceSettingsTreeNode> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// The number of devices that participate in this multidevice
        /// selection
        /// </summary>
        public int DevicesCount
        {
            get { return m_devicesCount; }
        }

        /// <summary>
        /// Merges a device's setting tree with the existing tree. This way
        /// we can keep a valid capabilities set for each multidevice selection
        /// </summary>
        /// <param name="node">The tree node to merge</param>
        public bool MergeData(DeviceSettingsTreeNode node)
        {
            // Assume the cross setting is valid and deal with invalid
            // cross configuration cases
            bool isMatch = true;
            // The first device defines names, types and capabilities; later devices can only
            // narrow them.
            if (m_devicesCount == 0)
            {
                // First device simply assigns its info to the tree
                InitCapabilities(this);

                // The capabilities object is taken as is from the first device, so later narrowing
                // writes into that same object.
                m_capabilities = node.Capabilities;
                m_nodeName = node.NodeName;
                m_whatAmI = node.WhatAmI;
                m_setting = node.Setting;
                m_treeKey = node.TreeKey;

                // If this node is a parent then recursively merge
                // its children
                if (NodeType.Branch == m_whatAmI)
                {
                    m_children = new List<MultiDeviceSettingsTreeNode>();
                    foreach (DeviceSettingsTreeNode deviceChild in node.Children)
                    {
                        m_children.Add(new MultiDeviceSettingsTreeNode());
                        // Once a child mismatches, && skips MergeData on the remaining children,
                        // but each still gets an empty node in the list.
                        isMatch = isMatch && m_children.Last().MergeData(deviceChild);
                    }
                }
            }
            else
            {
                // Subsequent device will make sure the node types match
                // if so then they are merged
                if ((m_nodeName != node.NodeName)
                    || (m_whatAmI != node.WhatAmI)
                    || (m_treeKey != node.TreeKey)
                    || (m_capabilities.Radix != node.Capabilities.Radix)
                    || (m_capabilities.Type != node.Capabilities.Type))
                {
                    // On mismatch nothing is merged, but the device is still counted below.
                    isMatch = false;
                }
                if (isMatch)
                {
                    // Device is merged with the multidevice data
                    if (NodeType.Leaf == WhatAmI)
                    {
                        // We are dealing with a simple leaf just merge
                        // its attributes now
                        // READ security level is the highest of the two trees
                        if ((node.Capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Private)
                            || (m_capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Private))
                        {
                            // Strictness order is Private, Admin, Operator, Public; the merged
                            // level is the stricter of the two so no device is given looser
                            // access.
                            m_capabilities.ReadAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Private;
                        }
                        else if ((node.Capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Admin)
                            || (m_capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Admin))
                        {
                            m_capabilities.ReadAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Admin;
                        }
                        else if ((node.Capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Operator)
                            || (m_capabilities.ReadAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Operator))
                        {
                            m_capabilities.ReadAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Operator;
                        }
                        else
                        {
                            m_capabilities.ReadAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Public;
                        }
                        // WRITE security level is the highest of the two trees
                        if ((node.Capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Private)
                            || (m_capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Private))
                        {
                            m_capabilities.WriteAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Private;
                        }
                        else if ((node.Capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Admin)
                            || (m_capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Admin))
                        {
                            m_capabilities.WriteAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Admin;
                        }
                        else if ((node.Capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Operator)
                            || (m_capabilities.WriteAccessLevel == DeviceSettingsTreeNode.LeafAccessLevel.Operator))
                        {
                            m_capabilities.WriteAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Operator;
                        }
                        else
                        {
                            m_capabilities.WriteAccessLevel = DeviceSettingsTreeNode.LeafAccessLevel.Public;
                        }
                        // Conflicting unit then clear it so it does not show
                        if (m_capabilities.Unit != node.Capabilities.Unit)
                        {
                            // Units that differ are cleared, since no single unit is right for all
                            // devices.
                            m_capabilities.Unit = "";
                        }
                        // Merge access level
                        if ((m_capabilities.Access == DeviceSettingsTreeNode.LeafAccess.W_O)
                            || (node.Capabilities.Access == DeviceSettingsTreeNode.LeafAccess.W_O))
                        {
                            // Write-only wins over read-only, which wins over read-write: e.g. W_O
                            // and R_O merge to W_O.
                            m_capabilities.Access = DeviceSettingsTreeNode.LeafAccess.W_O;
                        }
                        else if ((m_capabilities.Access == DeviceSettingsTreeNode.LeafAccess.R_O)
                            || (node.Capabilities.Access == DeviceSettingsTreeNode.LeafAccess.R_O))
                        {
                            m_capabilities.Access = DeviceSettingsTreeNode.LeafAccess.R_O;
                        }
                        else
                        {
                            m_capabilities.Access = DeviceSettingsTreeNode.LeafAccess.R_W;
                        }
                        // MaxLength is the smallest of the two trees
                        if (m_capabilities.MaxLength > node.Capabilities.MaxLength)
                        {
                            // Lengths and ranges are intersected so a value is accepted only if
                            // every device accepts it, e.g. 0..100 and 10..200 give 10..100.
                            m_capabilities.MaxLength = node.Capabilities.MaxLength;
                        }
                        // MinLength is the biggest of the two trees
                        if (m_capabilities.MinLength < node.Capabilities.MinLength)
                        {
                            m_capabilities.MinLength = node.Capabilities.MinLength;
                        }
                        // Check whether the range is valid
                        if (m_capabilities.MinLength > m_capabilities.MaxLength)
                        {
                            // Disjoint ranges collapse to the single value MaxLength instead of
                            // leaving an inverted range.
                            m_capabilities.MinLength = m_capabilities.MaxLength;
                        }
                        // MaxRange is the smallest of the two trees
                        if (m_capabilities.MaxRange > node.Capabilities.MaxRange)
                        {
                            m_capabilities.MaxRange = node.Capabilities.MaxRange;
                        }
                        // MinRange is the biggest of the two trees
                        if (m_capabilities.MinRange < node.Capabilities.MinRange)
                        {
                            m_capabilities.MinRange = node.Capabilities.MinRange;
                        }
                        // Check whether the range is valid
                        if (m_capabilities.MinRange > m_capabilities.MaxRange)
                        {
                            // Same collapse for ranges: 0..5 merged with 10..20 becomes 10..5 and
                            // then 5..5.
                            m_capabilities.MinRange = m_capabilities.MaxRange;
                        }
                        // MaxRange is the smallest of the two trees
                        if (m_capabilities.RMaxRange > node.Capabilities.RMaxRange)
                        {
                            m_capabilities.RMaxRange = node.Capabilities.RMaxRange;
                        }
                        // MinRange is the biggest of the two trees
                        if (m_capabilities.RMinRange < node.Capabilities.RMinRange)
                        {
                            m_capabilities.RMinRange = node.Capabilities.RMinRange;
                        }
                        // Check whether the range is valid
                        if (m_capabilities.RMinRange > m_capabilities.RMaxRange)
                        {
                            m_capabilities.RMinRange = m_capabilities.RMaxRange;
                        }
                        // Keep only the enumeration values both trees have in common
                        if (DeviceSettingsTreeNode.LeafType.Enum == m_capabilities.Type)
                        {
                            List<string> joint = new List<string>();
                            // Both lists are sorted in place, including the list owned by the
                            // device's tree, so that a single merge walk finds the common entries.
                            m_capabilities.EnumList.Sort();
                            node.Capabilities.EnumList.Sort();

                            int i = 0;
                            int j = 0;
                            while (i < m_capabilities.EnumList.Count && j < node.Capabilities.EnumList.Count)
                            {
                                // Ordinal == and culture-aware CompareTo must agree on the sort
                                // order for the walk to find every shared value.
                                if (m_capabilities.EnumList[i] == node.Capabilities.EnumList[j])
                                {
                                    joint.Add(m_capabilities.EnumList[i]);
                                    i++;
                                    j++;
                                }
                                else if (m_capabilities.EnumList[i].CompareTo(node.Capabilities.EnumList[j]) < 0)
                                {
                                    i++;
                                }
                                else
                                {
                                    j++;
                                }
                            }

                            // Refilled in place so the same list object keeps being used.
                            m_capabilities.EnumList.Clear();
                            foreach (string itemValue in joint)
                            {
                                m_capabilities.EnumList.Add(itemValue);
                            }
                        }
                        // If the values are not identical, then clear them
                        if (m_setting != node.Setting)
                        {
                            // A value shared by all devices is kept; differing values show as
                            // empty so none is applied by mistake.
                            m_setting = "";
                        }
                    }
                    else
                    {
                        // Recurse merge for all children with the same name
                        foreach (MultiDeviceSettingsTreeNode childNode in m_children)
                        {
                            // Children are paired by name, not position; a child missing on the
                            // device stays unmerged. A missing or mismatching child makes the
                            // returned value false.
                            bool childFound = false;
                            foreach (DeviceSettingsTreeNode deviceChild in node.Children)
                            {
                                if (deviceChild.NodeName == childNode.NodeName)
                                {
                                    childFound = true;
                                    isMatch = childNode.MergeData(deviceChild) && isMatch;
                                }
                            }
                            isMatch = isMatch && childFound;
                        }
                    }
                }
            }
            // Increment the number of devices that participate in multidevice merge
            m_devicesCount++;
            // False means this device's tree did not fit the merged tree, either here or at a
            // child.
            return isMatch;
        }

        #endregion
    }
}
