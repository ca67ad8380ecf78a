/*
 * Extension helpers for UI Toolkit: rich-text link tags, class toggling, a timed scroll animation,
 * and reflection that fills members marked with VisualElementReferenceAttribute from a visual
 * tree. It also covers wheel-event capture for scroll views, dropdown items bound to an observable
 * value, ancestor lookup by class and panel scale. Some helpers reach non-public UI Toolkit
 * members by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Studio.Common.Observables;
using Studio.UI.Dropdown;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public static class VisualElementUtility
    {
        /// <summary>
        /// Closes the underline, color and link tags opened by FormatLabelLinkOpeningTag, in
        /// reverse order.
        /// </summary>
        public const string LinkClosingTag = "</u></color></link>";
        public static string FormatLabelLinkOpeningTag(string url) => $"<link=\"{url}\"><color={LinkColor}><u>";
        /// <summary>
        /// Read each time an opening tag is built, so a change only affects text formatted
        /// afterwards.
        /// </summary>
        public static string LinkColor { get; set; } = "#42C0FB";
        
        public static void SetContainsClass(this VisualElement element, string className, bool value)
        {
            // A null or empty class name does nothing, whether adding or removing.
            if (string.IsNullOrEmpty(className))
            {
                return;
            }

            if (value)
            {
                element.AddToClassList(className);
            }
            else
            {
                element.RemoveFromClassList(className);
            }
        }

        public static async UniTask ScrollOverTime(this ScrollView scrollView, Vector2 target, float time)
        {
            // Clamping keeps the animation inside the scrollable range, so the end offset is one
            // the scroll view can reach.
            target.x = Mathf.Clamp(target.x, scrollView.horizontalScroller.lowValue, scrollView.horizontalScroller.highValue);
            target.y = Mathf.Clamp(target.y, scrollView.verticalScroller.lowValue, scrollView.verticalScroller.highValue);
            
            var current = scrollView.scrollOffset;
            var s = Stopwatch.StartNew();

            // Example: a time of 0.25 gives 250 ms. A time of zero or less skips the loop and
            // jumps straight to the target.
            int totalMs = Mathf.RoundToInt(time * 1000);

            while (s.ElapsedMilliseconds < totalMs)
            {
                // Progress runs linearly from 0 toward 1 from a start offset captured once, so any
                // other scrolling during the animation is overwritten each frame.
                float progress = (float) s.ElapsedMilliseconds / totalMs;
                scrollView.scrollOffset = Vector2.Lerp(current, target, progress);
                await UniTask.Yield(PlayerLoopTiming.Update);
            }

            // Set after the loop because the last frame's progress stays below 1.
            scrollView.scrollOffset = target;
        }
        
        /// <summary>
        /// Walks from the runtime type up through each base type, so members declared on base
        /// classes are filled too. For a marked property, each path name is queried under the
        /// element found for the previous name, and the property name is used when no path is
        /// given. A missing step logs an error and assigns null.
        /// </summary>
        public static void GetVisualElementReferences(this object obj, VisualElement root)
        {
            Type type = obj.GetType();
            while (type != null)
            {
                var properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                foreach (var prop in properties)
                {
                    // Inherited properties are skipped here so each one is handled once, at the
                    // class that declares it.
                    if (prop.DeclaringType != type)
                    {
                        continue;
                    }
                    
                    var customAttribute = prop.GetCustomAttribute<VisualElementReferenceAttribute>();

                    if (customAttribute != null)
                    {
                        var element = root;
                        string[] elementPath = customAttribute.ElementPath;
                        if (elementPath == null || elementPath.Length == 0)
                        {
                            elementPath = new string[] { prop.Name };
                        }

                        foreach (var name in elementPath)
                        {
                            var nextElement = element.Q<VisualElement>(name);
                            if (nextElement == null)
                            {
                                UnityEngine.Debug.LogError($"Could not find element with name {name} in parent element {element.name}");
                                element = null;
                                break;
                            }
                            element = nextElement;
                        }
                        
                        // The element is assigned as found, so the property needs a setter and a
                        // type compatible with the element's runtime type.
                        prop.SetValue(obj, element);
                    }
                }

                // [field: VisualElementReference] puts the attribute on an auto-property's backing
                // field, "<Name>k__BackingField"; the element is looked up by the property's name.
                var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                foreach (var field in fields)
                {
                    var customAttribute = field.GetCustomAttribute<VisualElementReferenceAttribute>();
                    if (customAttribute == null)
                    {
                        continue;
                    }

                    var name = field.Name;
                    if (name.StartsWith("<") && name.EndsWith(">k__BackingField"))
                    {
                        // Example: "<Header>k__BackingField" has 23 characters, and 23 - 17 = 6
                        // characters from index 1 give "Header".
                        name = name.Substring(1, name.Length - "<>k__BackingField".Length);
                    }

                    // A plain field uses its own name when the attribute has no path.
                    field.SetValue(obj, FindReferencedElement(root, customAttribute, name));
                }

                type = type.BaseType;
            }
        }
        
        /// <summary>
        /// The element a [field: VisualElementReference] names, found as for properties: a broken
        /// path gives null.
        /// </summary>
        private static VisualElement FindReferencedElement(VisualElement root, VisualElementReferenceAttribute customAttribute, string memberName)
        {
            var element = root;
            string[] elementPath = customAttribute.ElementPath;
            if (elementPath == null || elementPath.Length == 0)
            {
                elementPath = new string[] { memberName };
            }

            // Example: the path ("panel", "title") finds "panel" under root, then "title" under
            // that element.
            foreach (var name in elementPath)
            {
                var nextElement = element.Q<VisualElement>(name);
                if (nextElement == null)
                {
                    UnityEngine.Debug.LogError($"Could not find element with name {name} in parent element {element.name}");
                    return null;
                }
                element = nextElement;
            }

            return element;
        }
        
        public static void DisallowChildScrolling(this ScrollView scrollView)
        {
            // OnScrollWheel is a non-public ScrollView method looked up by name.
            var onScrollWheelMethod = typeof(ScrollView).GetMethod("OnScrollWheel", BindingFlags.Instance | BindingFlags.NonPublic);
            
            // Registered in the trickle-down phase, so the scroll view handles the wheel event and
            // stops it before its descendants see it.
            scrollView.RegisterCallback<WheelEvent>(evt =>
            {
                onScrollWheelMethod.Invoke(scrollView, new object[] { evt });
                evt.StopPropagation();
            }, TrickleDown.TrickleDown);
        }

        public static void AddMenuItem<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T value, string displayName)
        {
            // The checked state compares value to the observable's current value with the default
            // equality comparer. It is computed once when the item is added; choosing the item
            // writes value back.
            menu.AddItem(displayName, EqualityComparer<T>.Default.Equals(value, observableValue.Value), () =>
            {
                observableValue.Value = value;
            });
        }

        public static void AddMenuItems<T>(this GenericDropdownMenuWrapper menu, IObservableValue<T> observableValue, T[] values, Func<T, string> valueToDisplayName)
        {
            foreach (var value in values)
            {
                var displayName = valueToDisplayName(value);
                menu.AddMenuItem(observableValue, value, displayName);
            }
        }

        /// <summary>
        /// Checks the element itself first, then climbs through its parents, and returns null once
        /// past the root.
        /// </summary>
        public static VisualElement GetFirstAncestorWithClass(this VisualElement element, string className)
        {
            if (element == null)
            {
                return null;
            }
            
            if (element.ClassListContains(className))
            {
                return element;
            }

            return element.parent.GetFirstAncestorWithClass(className);
        }

        public static void SetScrollSpeed(this GenericDropdownMenuWrapper menu, float value)
        {
            var scrollView = menu.ScrollView;
            if (scrollView == null)
            {
                UnityEngine.Debug.LogError("Could not find ScrollView in GenericDropdownMenu");
                return;
            }

            // Sets the distance scrolled per wheel step.
            scrollView.mouseWheelScrollSize = value;
        }

        public static float GetScale(VisualElement visualElement)
        {
            var panel = visualElement.panel;
            if (panel == null)
            {
                return 1;
            }

            // Reads the panel's non-public scale property through reflection; an element with no
            // panel reports 1.
            return (float) panel.GetType().GetProperty("scale", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        }
    }
}
