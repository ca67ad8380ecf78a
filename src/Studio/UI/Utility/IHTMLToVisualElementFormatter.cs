/*
 * Contract for turning HtmlAgilityPack document nodes, links and images into UI Toolkit elements,
 * and for swapping the texture in an image element later. The constants hold class name strings,
 * and FormatImage also returns a MaintainAspectRatioManipulator through an out parameter.
 */
namespace Studio.UI.Utility
{
    using HtmlAgilityPack;
    using Studio.UI.Manipulators;
    using UnityEngine;
    using UnityEngine.UIElements;

    public interface IHTMLToVisualElementFormatter
    {
        const string ContentClass = "web-content";
        const string ImageClass = "web-content__image";
        const string LoadingSpinnerClass = "loading-spinner";

        VisualElement FormatDocument(HtmlNode documentNode);
        
        VisualElement FormatLink(string link, string linkText = null);
        
        VisualElement FormatImage(Texture2D image, out MaintainAspectRatioManipulator manipulator);

        void UpdateImageElement(VisualElement imageElementParent, Texture2D image);
    }
}
