/*
 * Contract for a view built from added HTML, images and links, where images can be replaced by
 * index and Clear empties the view.
 */
using UnityEngine;

namespace Studio.UI.Components
{
    public interface IWebContentViewComponent
    {
        public void Clear();

        public void AddHTML(string html);

        public void AddImage(Texture2D image);

        public void UpdateImage(int index, Texture2D image);

        public void AddLink(string link, string linkText = null);
    }
}
