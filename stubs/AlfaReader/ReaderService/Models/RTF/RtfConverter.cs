// Stand-in for AlfaReader.ReaderService.Models.RTF (the maker's reader library, not served here): RtfConverter, HTML to RTF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace AlfaReader.ReaderService.Models.RTF
{
    /// <summary>
    /// Turns an HTML fragment (e.g. a book description) into an RTF document. Block elements
    /// (p, div, h1-h6, li, blockquote, pre, tr…) become paragraphs, br a line break; b/strong,
    /// i/em, u, s/strike/del become bold, italic, underline, strike-through; headings are bold and
    /// larger; list items get a bullet or their number. Text is HTML-decoded, HTML white space is
    /// collapsed (kept in pre), and RTF special and non-ASCII characters are escaped (\uN?).
    /// Text without any tag becomes one paragraph per non-empty line. An instance converts one
    /// text at a time.
    /// </summary>
    public class RtfConverter
    {
        private const string Header = @"{\rtf1\ansi\ansicpg1252\deff0\uc1{\fonttbl{\f0\fswiss Segoe UI;}{\f1\fmodern Consolas;}}\pard\f0\fs20 ";

        private static readonly HashSet<string> BlockTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "dl", "dt", "dd", "blockquote", "pre",
            "table", "tr", "section", "article", "header", "footer", "aside", "nav", "figure", "figcaption", "address",
            "hr", "center", "main", "body"
        };

        private static readonly HashSet<string> SkippedTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style", "head", "title", "noscript", "template", "object", "iframe"
        };

        private static readonly Dictionary<string, string> InlineFormats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "b", @"\b" }, { "strong", @"\b" },
            { "i", @"\i" }, { "em", @"\i" }, { "cite", @"\i" }, { "var", @"\i" }, { "dfn", @"\i" },
            { "u", @"\ul" }, { "ins", @"\ul" },
            { "s", @"\strike" }, { "strike", @"\strike" }, { "del", @"\strike" },
            { "sup", @"\super" }, { "sub", @"\sub" }
        };

        // Font sizes of h1..h6 in half-points (the body text is \fs20, 10 pt).
        private static readonly int[] HeadingSizes = { 32, 28, 24, 22, 20, 20 };

        private StringBuilder rtf;
        private bool paragraphHasContent;
        private bool paragraphPending;
        private bool spacePending;
        private bool lineHasText;
        private int preDepth;
        private Stack<int> listCounters;

        public string ConvertHTMLtoRTF(string html)
        {
            rtf = new StringBuilder(Header);
            paragraphHasContent = false;
            paragraphPending = false;
            spacePending = false;
            lineHasText = false;
            preDepth = 0;
            listCounters = new Stack<int>();

            if (!string.IsNullOrWhiteSpace(html))
            {
                var document = new HtmlDocument();
                document.LoadHtml(html);
                if (document.DocumentNode.Descendants().Any(n => n.NodeType == HtmlNodeType.Element))
                {
                    WriteChildren(document.DocumentNode);
                }
                else
                {
                    WritePlainText(WebUtility.HtmlDecode(html));
                }
            }

            rtf.Append('}');
            return rtf.ToString();
        }

        private void WritePlainText(string text)
        {
            foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                EndParagraph();
                WriteText(line);
            }
        }

        private void WriteChildren(HtmlNode node)
        {
            foreach (var child in node.ChildNodes)
            {
                WriteNode(child);
            }
        }

        private void WriteNode(HtmlNode node)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Text:
                    WriteText(WebUtility.HtmlDecode(((HtmlTextNode)node).Text));
                    return;
                case HtmlNodeType.Element:
                    break;
                default:
                    // Comments (and the doctype) carry no text.
                    return;
            }

            var name = node.Name;
            if (SkippedTags.Contains(name))
            {
                return;
            }
            if (string.Equals(name, "br", StringComparison.OrdinalIgnoreCase))
            {
                FlushParagraph();
                rtf.Append(@"\line ");
                paragraphHasContent = true;
                lineHasText = false;
                spacePending = false;
                return;
            }

            bool block = BlockTags.Contains(name);
            if (block)
            {
                EndParagraph();
            }

            bool isList = string.Equals(name, "ul", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "ol", StringComparison.OrdinalIgnoreCase);
            bool isPre = string.Equals(name, "pre", StringComparison.OrdinalIgnoreCase);
            if (isList)
            {
                // -1 marks a bulleted list; a numbered one counts from 0.
                listCounters.Push(string.Equals(name, "ol", StringComparison.OrdinalIgnoreCase) ? 0 : -1);
            }
            if (isPre)
            {
                preDepth++;
            }

            string format = InlineFormat(name);
            if (format != null)
            {
                if (spacePending)
                {
                    // A space before the element stays outside its formatting.
                    spacePending = false;
                    WriteRaw(" ");
                }
                FlushParagraph();
                rtf.Append('{').Append(format).Append(' ');
            }
            if (string.Equals(name, "li", StringComparison.OrdinalIgnoreCase))
            {
                WriteListMarker();
            }

            WriteChildren(node);

            if (format != null)
            {
                rtf.Append('}');
            }
            if (isPre)
            {
                preDepth--;
            }
            if (isList)
            {
                listCounters.Pop();
            }
            if (block)
            {
                EndParagraph();
            }
        }

        private static string InlineFormat(string tagName)
        {
            if (InlineFormats.TryGetValue(tagName, out string format))
            {
                return format;
            }
            if (tagName.Length == 2 && (tagName[0] == 'h' || tagName[0] == 'H') && tagName[1] >= '1' && tagName[1] <= '6')
            {
                return @"\b\fs" + HeadingSizes[tagName[1] - '1'];
            }
            if (string.Equals(tagName, "pre", StringComparison.OrdinalIgnoreCase) || string.Equals(tagName, "code", StringComparison.OrdinalIgnoreCase))
            {
                return @"\f1\fs18";
            }
            return null;
        }

        private void WriteListMarker()
        {
            string marker = "\u2022\t";
            if (listCounters.Count > 0 && listCounters.Peek() >= 0)
            {
                int number = listCounters.Pop() + 1;
                listCounters.Push(number);
                marker = number + ".\t";
            }
            WriteRaw(marker);
            lineHasText = false;
        }

        /// <summary>Writes HTML text: white space collapsed outside pre, kept (new lines as \line) inside.</summary>
        private void WriteText(string text)
        {
            if (preDepth > 0)
            {
                var lines = text.Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        FlushParagraph();
                        rtf.Append(@"\line ");
                        paragraphHasContent = true;
                        lineHasText = false;
                    }
                    WriteRaw(lines[i]);
                }
                return;
            }

            foreach (char c in text)
            {
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f')
                {
                    // White space at the start of a paragraph or line is dropped.
                    spacePending = lineHasText;
                    continue;
                }
                if (spacePending)
                {
                    spacePending = false;
                    WriteRaw(" ");
                }
                WriteRaw(c.ToString());
            }
        }

        /// <summary>Writes text as it is, escaped for RTF.</summary>
        private void WriteRaw(string text)
        {
            if (text.Length == 0)
            {
                return;
            }
            FlushParagraph();
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                        rtf.Append(@"\\");
                        break;
                    case '{':
                        rtf.Append(@"\{");
                        break;
                    case '}':
                        rtf.Append(@"\}");
                        break;
                    case '\t':
                        rtf.Append(@"\tab ");
                        break;
                    case '\u00A0':
                        rtf.Append(@"\~");
                        break;
                    default:
                        if (c < 0x20)
                        {
                            // Other control characters have no place in the text.
                        }
                        else if (c < 0x80)
                        {
                            rtf.Append(c);
                        }
                        else
                        {
                            // \uN takes a signed 16-bit number; '?' is the fallback for old readers.
                            rtf.Append(@"\u").Append((short)c).Append('?');
                        }
                        break;
                }
            }
            paragraphHasContent = true;
            lineHasText = true;
        }

        /// <summary>Marks the end of the current paragraph; the \par is written before the next content.</summary>
        private void EndParagraph()
        {
            if (paragraphHasContent)
            {
                paragraphPending = true;
                paragraphHasContent = false;
            }
            lineHasText = false;
            spacePending = false;
        }

        private void FlushParagraph()
        {
            if (paragraphPending)
            {
                rtf.Append(@"\par ");
                paragraphPending = false;
            }
        }
    }
}
