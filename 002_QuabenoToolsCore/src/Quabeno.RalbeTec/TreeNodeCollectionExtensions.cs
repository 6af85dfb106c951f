/*
 * Saves and restores which nodes of an ASP.NET TreeView node collection are expanded, identifying
 * nodes by their Value. GetExpandedNodeValuesRecursive collects the values of expanded nodes from
 * the whole tree. SetExpandedNodesFromValuesRecursive looks up each value with
 * FindRecursiveByValue and expands the node it finds.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Linq;

namespace Quabeno.RalbeTec
{
    public static class TreeNodeCollectionExtensions
    {
        /// <summary>
        /// Pre-order depth-first search that returns the first node whose Value equals the given
        /// one under ordinal string comparison. A null collection or no match returns null.
        /// </summary>
        public static TreeNode FindRecursiveByValue(this TreeNodeCollection collection, string value)
        {
            if (collection != null)
            {
                foreach (TreeNode node in collection)
                {
                    if (node.Value == value)
                    {
                        return node;
                    }

                    if (node.ChildNodes != null)
                    {
                        TreeNode foundNode = FindRecursiveByValue(node.ChildNodes, value);

                        if (foundNode != null)
                        {
                            return foundNode;
                        }
                    }
                }
            }

            return null;
        }

        public static string[] GetExpandedNodeValuesRecursive(this TreeNodeCollection collection)
        {
            List<string> expandedValues = new List<string>();

            if (collection != null)
            {
                foreach (TreeNode node in collection)
                {
                    // Expanded is a nullable bool. Only nodes explicitly set to true are recorded,
                    // and nodes that are unset or collapsed are skipped.
                    if (node.Expanded.HasValue)
                    {
                        if (node.Expanded.Value)
                        {
                            expandedValues.Add(node.Value);
                        }
                    }

                    if (node.ChildNodes != null)
                    {
                        string[] childExpandedValues = GetExpandedNodeValuesRecursive(node.ChildNodes);
                        expandedValues.AddRange(childExpandedValues);
                    }
                }
            }

            return expandedValues.ToArray();
        }

        /// <summary>
        /// Only expands nodes: those already expanded stay expanded and nothing is collapsed. If
        /// several nodes share a value, only the first in pre-order is expanded, and values with no
        /// matching node are skipped.
        /// </summary>
        public static void SetExpandedNodesFromValuesRecursive(this TreeNodeCollection collection, string[] expandedValues)
        {
            if (expandedValues != null)
            {
                foreach (string expandedValue in expandedValues)
                {
                    TreeNode node = TreeNodeCollectionExtensions.FindRecursiveByValue(collection, expandedValue);

                    if (node != null)
                    {
                        node.Expand();
                    }
                }
            }
        }
    }
}
