/*
 * Adds two helpers for sequences of XmlTag: one finds the first tag whose Name equals any of the
 * given names, and the other joins each tag's hierarchical string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RENVATRA.Xml
{
    /// <summary>Methods that make <see cref="XmlTag"/> collections manipulations easier.</summary>
    public static class Extensions
    {
        /// <summary>
        /// Tags are scanned in order, so the first matching tag wins. foundTag is left unchanged
        /// when nothing matches, and an empty names array always gives false.
        /// </summary>
        public static bool TryFindingName(this IEnumerable<XmlTag> tags, ref XmlTag foundTag, params string[] names)
        {
            foreach (var tag in tags)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (tag.Name.Equals(names[i]))
                    {
                        foundTag = tag;
                        return true;
                    }
                }
            }
            return false;
        }
        public static string ToStringHierarchical(this IEnumerable<XmlTag> tags)
        {
            // An empty sequence gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (var tag in tags)
                sb.Append(tag.ToStringHierarchical());
            return sb.ToString();
        }
    }
}
