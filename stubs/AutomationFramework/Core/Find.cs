// Stand-in for the automation framework's element search, run on the browser's current page.
using System;
using System.Collections.Generic;
using System.Linq;
using ArtOfTest.WebAii.Controls.HtmlControls;
using HtmlAgilityPack;

namespace ArtOfTest.WebAii.Core
{
    public class Find
    {
        private readonly Browser _browser;

        public Find(Browser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// The element that the expression finds on the current page, or null when none matches.
        /// </summary>
        public T ByExpression<T>(HtmlFindExpression expression) where T : HtmlControl, new()
        {
            HtmlNode current = _browser.Document?.DocumentNode;
            IEnumerable<HtmlNode> candidates = Elements(current);

            foreach (string clause in expression.Clauses)
            {
                if (clause == "|")
                {
                    current = candidates.FirstOrDefault();
                    candidates = Elements(current);
                    continue;
                }

                int split = clause.IndexOf('=');
                string name = clause.Substring(0, split);
                string value = clause.Substring(split + 1);

                if (name.Equals("tagIndex", StringComparison.OrdinalIgnoreCase))
                {
                    string[] tagAndIndex = value.Split(':');
                    candidates = candidates.Where(node => node.Name.Equals(tagAndIndex[0], StringComparison.OrdinalIgnoreCase))
                                           .Skip(int.Parse(tagAndIndex[1])).Take(1);
                }
                else if (name.Equals("tagname", StringComparison.OrdinalIgnoreCase))
                {
                    candidates = candidates.Where(node => node.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    // In this stub a value must equal the attribute exactly, and textcontent is
                    // taken as an attribute name; the framework's expressions also accept ~ for a
                    // partial match and textcontent for an element's text.
                    candidates = candidates.Where(node => node.GetAttributeValue(name, null) == value);
                }
            }

            HtmlNode found = candidates.FirstOrDefault();
            return found == null ? null : new T { Node = found };
        }

        private static IEnumerable<HtmlNode> Elements(HtmlNode from)
        {
            return from == null
                ? Enumerable.Empty<HtmlNode>()
                : from.Descendants().Where(node => node.NodeType == HtmlNodeType.Element);
        }
    }
}
