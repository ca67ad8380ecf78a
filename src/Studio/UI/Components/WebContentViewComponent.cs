using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
	public class WebContentViewComponent : IWebContentViewComponent
    {
        public VisualElement ParentElement { get; }

        private readonly IHTMLToVisualElementFormatter _formatter;
        private readonly System.Collections.Generic.Dictionary<VisualElement, MaintainAspectRatioManipulator> _imageManipulators = new();

        public WebContentViewComponent(VisualElement parentElement, IHTMLToVisualElementFormatter formatter)
        {
            ParentElement = parentElement;
            _formatter = formatter;
        }

        public void Clear()
        {
            // The manipulator map is cleared along with the elements it is keyed by.
            ParentElement.Clear();
            _imageManipulators.Clear();
        }

        public void AddHTML(string html)
        {
            if (string.IsNullOrEmpty(html))
                return;

            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);

            // The whole parsed document becomes a single child element of the parent.
            var element = _formatter.FormatDocument(doc.DocumentNode);
            ParentElement.Add(element);
        }

        public void AddImage(Texture2D image)
        {
            var element = _formatter.FormatImage(image, out var mat);
            _imageManipulators[element] = mat;
            ParentElement.Add(element);
        }

        public void UpdateImage(int index, Texture2D image)
        {
            // The index counts every child, including HTML and link elements. It must point at an
            // element added by AddImage, or the manipulator lookup throws.
            var element = ParentElement[index];
            _formatter.UpdateImageElement(element, image);
            var mat = _imageManipulators[element];
            // Example: a 1920x1080 texture gives about 1.78. With no texture the ratio falls back
            // to 1 and the manipulator is disabled.
            mat.AspectRatio = image ? (float)image.width / image.height : 1;
            mat.Enabled = image != null;
            mat.Update();
        }

        public void AddLink(string link, string linkText = null)
        {
            var element = _formatter.FormatLink(link, linkText);
            ParentElement.Add(element);
        }
    }
}
