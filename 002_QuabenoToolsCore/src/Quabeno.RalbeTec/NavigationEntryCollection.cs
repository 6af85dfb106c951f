/*
 * List of navigation entries with depth-first search and removal across the whole tree formed by
 * each entry's Children.
 */
using System;
using System.Collections.Generic;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class NavigationEntryCollection : List<NavigationEntry>
    {
        /// <summary>
        /// Depth-first and pre-order: an entry is tested before its children, and the first match
        /// in list order is returned, or null if none matches. Entries with null Children are not
        /// recursed into.
        /// </summary>
        public NavigationEntry FindRecursive(Predicate<NavigationEntry> predicate)
        {
            foreach (NavigationEntry entry in this)
            {
                if (predicate(entry))
                {
                    return entry;
                }

                if (entry.Children != null)
                {
                    NavigationEntry foundEntry = entry.Children.FindRecursive(predicate);

                    if (foundEntry != null)
                    {
                        return foundEntry;
                    }
                }
            }

            return null;
        }

        public NavigationEntry GetById(string id)
        {
            return this.FindRecursive(entry => entry.Id == id);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet visited. Every entry with the
        /// id is removed at any depth, and a removed entry's children go with it without being
        /// searched.
        /// </summary>
        public void DeleteById(string id)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                NavigationEntry entry = this[i];

                if (entry.Id == id)
                {
                    this.RemoveAt(i);
                }
                else if (entry.Children != null)
                {
                    entry.Children.DeleteById(id);
                }
            }
        }
    }
}
