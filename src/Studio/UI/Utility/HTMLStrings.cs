/*
 * Lookup tables that map HTML tag names to the USS class of each supported block element and to
 * the rich-text tag each inline element becomes. The constants are the tag and attribute names the
 * HTML formatter compares node names against.
 */
using System.Collections.Generic;

namespace Studio.UI.Utility
{
    public static class HTMLStrings
    {
        /// <summary>
        /// Any tag missing from this table is rejected as a block element by the formatter. The pre
        /// tag shares the paragraph class.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> BlockElementStyles = new Dictionary<string, string>()
        {
            { "p", "web-content__p" },
            { "pre", "web-content__p" },
            { "h1", "web-content__h1" },
            { "h2", "web-content__h2" },
            { "h3", "web-content__h3" },
            { "h4", "web-content__h4" },
            { "h5", "web-content__h5" },
            { "h6", "web-content__h6" },
            { NameUL, "web-content__ul" },
            { NameOL, "web-content__ol" },
            { "li", "web-content__li" },
            { "blockquote", "web-content__blockquote" },
            { NameBR, "web-content__br" },
        };

        /// <summary>
        /// Each value is a bare opening tag. The closing tag is built by replacing "&lt;" with
        /// "&lt;/", so a value must not contain attributes or a second tag.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> InlineElementTags = new Dictionary<string, string>()
        {
            { "strong", "<b>" },
            { "em", "<i>" },
            { "u", "<u>" },
            { "s", "<s>" },
            { "sub", "<sub>" },
            { "sup", "<sup>" },
        };
        
        public const string NameBR = "br";
        public const string NameUL = "ul";
        public const string NameOL = "ol";
        /// <summary>
        /// The node name HtmlAgilityPack gives to text nodes.
        /// </summary>
        public const string NameText = "#text";
        public const string NameP = "p";
        public const string NameA = "a";
        public const string NameSpan = "span";
        public const string NameHref = "href";
    }
}
