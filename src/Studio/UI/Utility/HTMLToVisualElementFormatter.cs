/*
 * Converts a parsed HtmlAgilityPack document into a UI Toolkit tree. Each top-level node becomes a
 * block element, and lists recurse into their items. For every other block, all inline content is
 * flattened into one rich-text string on a Label, and anchors become link tags. Each Label gets
 * its own cursor and click manipulators. FormatLink and FormatImage build the same outer
 * "web-content" wrapper for a single link or an image; the image version shows a loading spinner
 * until UpdateImageElement receives a texture.
 */
using System.Text;
using Studio.UI.Controls;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    /// <summary>
    /// TCursor is whatever cursor type the handler works with; LinkCursor is the one passed to
    /// every Label's cursor manipulator.
    /// </summary>
    public class HTMLToVisualElementFormatter<TCursor> : IHTMLToVisualElementFormatter
    {
        public HTMLToVisualElementFormatter(
            ILinkHandler linkHandler,
            ICursorHandler<TCursor> cursorHandler,
            TCursor linkCursor)
        {
            LinkHandler = linkHandler;
            CursorHandler = cursorHandler;
            LinkCursor = linkCursor;
        }
        
        protected readonly ILinkHandler LinkHandler;
        protected readonly ICursorHandler<TCursor> CursorHandler;
        protected readonly TCursor LinkCursor;

        /// <summary>
        /// Both factories are virtual so a subclass can supply other manipulators. They are called
        /// once per Label, so no manipulator instance is shared between labels.
        /// </summary>
        protected virtual CursorManipulator<TCursor> CreateCursorManipulator(TCursor cursor, bool onlyOnTextLink)
        {
            return new CursorManipulator<TCursor>(CursorHandler, cursor, onlyOnTextLink);
        }
        
        protected virtual LinkClickManipulator CreateLinkClickManipulator()
        {
            return new LinkClickManipulator(LinkHandler);
        }

        /// <summary>
        /// Only direct children of the document node are visited. Whitespace text and unknown tags
        /// among them are dropped, so an empty document gives an empty container.
        /// </summary>
        public VisualElement FormatDocument(HtmlAgilityPack.HtmlNode documentNode)
        {
            var webContentElement = new VisualElement();
            webContentElement.AddToClassList("web-content");
            
            var blockNodes = documentNode.ChildNodes;

            foreach (var blockNode in blockNodes)
            {
                var element = FormatBlockElement(blockNode);
                if (element != null)
                {
                    webContentElement.Add(element);
                }
            }

            return webContentElement;
        }
        
        /// <summary>
        /// Returns null for whitespace-only text, and for tags missing from BlockElementStyles
        /// after logging a warning; every caller skips nulls.
        /// </summary>
        private VisualElement FormatBlockElement(HtmlAgilityPack.HtmlNode elementNode)
        {
            if (elementNode.Name == HTMLStrings.NameText)
            {
                // Ignore empty text
                if (string.IsNullOrWhiteSpace(elementNode.InnerText))
                {
                    return null;
                }

                // If we received just a text element, wrap it in an inline element and format the text.
                var stringBuilder = new StringBuilder();
                // The isLastChild flag is not read for text nodes, which return right after
                // appending.
                FormatTextElement(elementNode, stringBuilder, true);
                
                var blockElement = new Label(stringBuilder.ToString());
                // Loose text gets the paragraph class.
                blockElement.AddToClassList(HTMLStrings.BlockElementStyles["p"]);
                blockElement.AddManipulator(CreateCursorManipulator(LinkCursor, true));
                blockElement.AddManipulator(CreateLinkClickManipulator());
                return blockElement;
            }

            if (!HTMLStrings.BlockElementStyles.TryGetValue(elementNode.Name, out var blockClass))
            {
                Debug.LogWarning($"Found unexpected block element: {elementNode.Name}");
                return null;
            }
            
            // A block-level br becomes an empty element whose class supplies the spacing; its
            // children are never read.
            if (elementNode.Name == HTMLStrings.NameBR)
            {
                var blockElement = new VisualElement();
                blockElement.AddToClassList(blockClass);
                return blockElement;
            }
            
            switch (elementNode.Name)
            {
                case HTMLStrings.NameUL:
                case HTMLStrings.NameOL:
                {
                    var blockElement = new VisualElement();
                    blockElement.AddToClassList(blockClass);
                    
                    // Whitespace text between items returns null and is skipped. Items take the
                    // default branch below, which flattens everything inside an li as inline text.
                    foreach (var listItemNode in elementNode.ChildNodes)
                    {
                        var listItemElement = FormatBlockElement(listItemNode);
                        if (listItemElement != null)
                        {
                            blockElement.Add(listItemElement);
                        }
                    }
                    
                    return blockElement;
                }
                default:
                {
                    // Covers headings, paragraphs, pre, blockquote and li: the whole subtree
                    // becomes one rich-text string.
                    var stringBuilder = new StringBuilder();
                    FormatChildTextElements(elementNode, stringBuilder);
                    
                    var blockElement = new Label(stringBuilder.ToString());
                    blockElement.AddToClassList(blockClass);
                    blockElement.AddManipulator(CreateCursorManipulator(LinkCursor, true));
                    blockElement.AddManipulator(CreateLinkClickManipulator());
                    return blockElement;
                }
            }
        }
        
        private void FormatChildTextElements(HtmlAgilityPack.HtmlNode elementNode, StringBuilder stringBuilder)
        {
            // The index tells each child whether it is last among its parent's children, so a
            // trailing br adds no empty final line.
            for (int i = 0; i < elementNode.ChildNodes.Count; i++)
            {
                var textNode = elementNode.ChildNodes[i];
                FormatTextElement(textNode, stringBuilder, i == elementNode.ChildNodes.Count - 1);
            }
        }

        /// <summary>
        /// Appends the rich-text form of one inline node and recurses through its children. An
        /// unknown tag logs a warning but keeps its text, without markup.
        /// </summary>
        private void FormatTextElement(HtmlAgilityPack.HtmlNode textNode, StringBuilder stringBuilder, bool isLastChild)
        {
            if (textNode.Name == HTMLStrings.NameText)
            {
                // Entities such as &amp; are decoded so the label shows the literal character.
                string deEntitizedText = HtmlAgilityPack.HtmlEntity.DeEntitize(textNode.InnerText);
                stringBuilder.Append(deEntitizedText);
                return;
            }

            switch (textNode.Name)
            {
                case HTMLStrings.NameBR:
                    // Example: "a<br>b" gives "a", a newline, then "b"; "a<br>" gives just "a".
                    // The check is made against the current parent's children only.
                    if (!isLastChild)
                    {
                        stringBuilder.AppendLine();
                    }
                    break;
                case HTMLStrings.NameA:
                {
                    // An anchor without href, such as a named anchor, keeps its text but gets no
                    // link tag.
                    var linkTarget = textNode.Attributes[HTMLStrings.NameHref]?.Value;
                    if (linkTarget == null)
                    {
                        FormatChildTextElements(textNode, stringBuilder);
                        break;
                    }
                    // The opening tag nests link, color and underline tags, and LinkClosingTag
                    // closes them in reverse order around the recursively formatted link text.
                    stringBuilder.Append(VisualElementUtility.FormatLabelLinkOpeningTag(linkTarget));
                    FormatChildTextElements(textNode, stringBuilder);
                    stringBuilder.Append(VisualElementUtility.LinkClosingTag);
                }
                    break;
                case HTMLStrings.NameSpan:
                    FormatChildTextElements(textNode, stringBuilder);
                    break;
                default:
                {
                    // Example: <strong>x</strong> gives "<b>x</b>".
                    if (HTMLStrings.InlineElementTags.TryGetValue(textNode.Name, out var tag))
                    {
                        stringBuilder.Append(tag);
                        FormatChildTextElements(textNode, stringBuilder);
                        stringBuilder.Append(tag.Replace("<", "</"));
                    }
                    else
                    {
                        Debug.LogWarning($"Found unexpected inline element: {textNode.Name}");
                        FormatChildTextElements(textNode, stringBuilder);
                    }
                    break;
                }
            }
        }

        public VisualElement FormatLink(string link, string linkText = null)
        {
            // Null or empty link text falls back to the URL, so the label shows the address
            // itself.
            if (string.IsNullOrEmpty(linkText))
            {
                linkText = link;
            }

            var webContentElement = new VisualElement();
            webContentElement.AddToClassList("web-content");
            
            var linkLabel = new Label(VisualElementUtility.FormatLabelLinkOpeningTag(link) + linkText + VisualElementUtility.LinkClosingTag);
            
            linkLabel.AddToClassList(HTMLStrings.BlockElementStyles[HTMLStrings.NameP]);
            
            linkLabel.AddManipulator(CreateCursorManipulator(LinkCursor, true));
            linkLabel.AddManipulator(CreateLinkClickManipulator());

            webContentElement.Add(linkLabel);

            return webContentElement;
        }

        /// <summary>
        /// The aspect-ratio manipulator is handed back through the out parameter;
        /// UpdateImageElement does not change it.
        /// </summary>
        public VisualElement FormatImage(Texture2D image, out MaintainAspectRatioManipulator manipulator)
        {
            var webContentElement = new VisualElement();
            webContentElement.AddToClassList("web-content");
            
            var imageElement = new VisualElement();
            imageElement.AddToClassList("web-content__image");
            webContentElement.Add(imageElement);
            
            // The ratio is width over height, so an 800x400 texture gives 2. A missing texture
            // uses 1 and leaves the manipulator disabled. Unity's bool conversion also treats a
            // destroyed texture as missing.
            manipulator = new MaintainAspectRatioManipulator(image ? (float) image.width / image.height : 1);
            
            manipulator.Enabled = image != null;
            imageElement.AddManipulator(manipulator);

            var spinner = new LoadingSpinner();
            spinner.AddToClassList("loading-spinner");
            imageElement.Add(spinner);

            // Runs after the spinner is added, because UpdateImageElement queries for it and hides
            // it when a texture is present.
            UpdateImageElement(webContentElement, image);

            manipulator.Update();
            
            return webContentElement;
        }
        
        /// <summary>
        /// Expects the wrapper built by FormatImage: child 0 is the image element, and it must
        /// contain a LoadingSpinner. A texture sets the width to its pixel width and hides the
        /// spinner; null removes the inline width and shows the spinner again.
        /// </summary>
        public void UpdateImageElement(VisualElement imageElementParent, Texture2D image)
        {
            var imageElement = imageElementParent[0];
            imageElement.style.backgroundImage = new StyleBackground(image);
            imageElement.style.width = image ? new StyleLength(image.width) : new StyleLength(StyleKeyword.Null);
            imageElement.Q<LoadingSpinner>().style.display = new StyleEnum<DisplayStyle>(image ? DisplayStyle.None : DisplayStyle.Flex);
        }
    }
}
