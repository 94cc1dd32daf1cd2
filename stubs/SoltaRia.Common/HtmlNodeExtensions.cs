// Stand-in for SoltaRia.Common (the maker's library, not served here): HtmlAgilityPack node look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace SoltaRia.Common
{
    public static class HtmlNodeExtensions
    {
        /// <summary>All descendant elements (not the node itself) with the tag name, ignoring case, in document order.</summary>
        public static IEnumerable<HtmlNode> GetNodes(this HtmlNode node, string tagName)
        {
            if (node == null)
            {
                return Enumerable.Empty<HtmlNode>();
            }
            return node.Descendants()
                .Where(n => n.NodeType == HtmlNodeType.Element && string.Equals(n.Name, tagName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// First descendant element with the tag name whose attribute (name ignoring case) has
        /// exactly the given value; null when there is none.
        /// </summary>
        public static HtmlNode GetNode(this HtmlNode node, string tagName, string attributeName, string attributeValue)
        {
            return node.GetNodes(tagName).FirstOrDefault(n => n.Attributes
                .Any(a => string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase) && a.Value == attributeValue));
        }
    }
}
