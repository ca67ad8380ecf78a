/*
 * Resolves link strings to actions through a dictionary, the one passed in or a new empty one;
 * AddMapping adds or overwrites an entry, and OpenLink runs the mapped action or logs an error for
 * an unknown link.
 */
using System;
using System.Collections.Generic;
using Studio.UI.Handler;
using UnityEngine;

namespace Studio.View.Utility
{
    public class PlaceholderLinkHandler : ILinkHandler
    {
        private readonly Dictionary<string, Action> _mappedLinks;
        
        public PlaceholderLinkHandler(Dictionary<string, Action> mappedLinks = null)
        {
            _mappedLinks = mappedLinks ?? new Dictionary<string, Action>();
        }

        public void AddMapping(string link, Action action)
        {
            _mappedLinks[link] = action;
        }
        
        public void OpenLink(string link)
        {
            if (_mappedLinks.TryGetValue(link, out var action))
            {
                action?.Invoke();
            }
            else
            {
                Debug.LogError($"No action mapped for link: {link}");
            }
        }
    }
}
