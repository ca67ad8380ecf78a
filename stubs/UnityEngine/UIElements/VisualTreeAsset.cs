// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: a
// VisualTreeAsset read from a .uxml file (plain XML: each tag becomes the control its type name names, built by that
// control's UXML factory with the tag's attributes; Template/Instance tags clone other .uxml files; Style tags are
// kept as paths only). CloneTree/Instantiate build a fresh element tree each call. Resources.Load reads .uxml files
// through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        /// <summary>Lets Resources.Load&lt;VisualTreeAsset&gt; read .uxml files from the resources folder.</summary>
#pragma warning disable CA2255 // runs when the engine stand-in loads, before any Resources.Load
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterResourcesLoader()
        {
            Resources.RegisterFileLoader(".uxml", LoadFromFile);
        }
#pragma warning restore CA2255

        private XElement _root;
        private string _sourcePath;

        /// <summary>Reads the .uxml file at <paramref name="path"/> (how the start and Resources.Load create the asset).</summary>
        public static VisualTreeAsset LoadFromFile(string path)
        {
            // Unity's VisualTreeAsset has no public method that reads a .uxml file at run time,
            // because Unity builds the asset when the editor imports the file. This method and
            // FromUxml exist only in this stub, and each call parses the file again into a new
            // asset.
            return FromUxml(File.ReadAllText(path), path);
        }

        /// <summary>An asset for UXML text; <paramref name="sourcePath"/> resolves relative template paths.</summary>
        public static VisualTreeAsset FromUxml(string uxml, string sourcePath = null)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset._root = XDocument.Parse(uxml).Root;
            asset._sourcePath = sourcePath;
            asset.name = sourcePath != null ? Path.GetFileNameWithoutExtension(sourcePath) : "VisualTreeAsset";
            return asset;
        }

        public TemplateContainer Instantiate() => CloneTree();

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        /// <summary>Builds the asset's elements and adds them under <paramref name="target"/>.</summary>
        public void CloneTree(VisualElement target)
        {
            CloneTree(target, out _, out _);
        }

        public void CloneTree(VisualElement target, out int firstElementIndex, out int elementAddedCount)
        {
            firstElementIndex = target?.childCount ?? 0;
            elementAddedCount = 0;
            if (target == null || _root == null) return;
            var templates = ReadTemplates();
            var cc = new CreationContext(target, this);
            foreach (var child in _root.Elements())
            {
                var element = Build(child, templates, cc);
                if (element == null) continue;
                target.Add(element);
                elementAddedCount++;
            }
        }

        private Dictionary<string, VisualTreeAsset> ReadTemplates()
        {
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var t in _root.Elements().Where(e => e.Name.LocalName == "Template"))
            {
                var templateName = (string)t.Attribute("name");
                var src = (string)t.Attribute("src") ?? (string)t.Attribute("path");
                if (templateName == null || src == null) continue;
                var path = ResolvePath(src);
                if (path != null && File.Exists(path)) templates[templateName] = LoadFromFile(path);
                else Debug.LogWarning($"UXML template '{templateName}' not found: {src}");
            }
            return templates;
        }

        private string ResolvePath(string src)
        {
            var clean = src.Split('?')[0];
            if (Path.IsPathRooted(clean)) return clean;
            var dir = _sourcePath != null ? Path.GetDirectoryName(Path.GetFullPath(_sourcePath)) : Directory.GetCurrentDirectory();
            var candidate = Path.Combine(dir, clean);
            if (File.Exists(candidate)) return candidate;
            var byName = Path.Combine(dir, Path.GetFileName(clean));
            return File.Exists(byName) ? byName : candidate;
        }

        private VisualElement Build(XElement node, Dictionary<string, VisualTreeAsset> templates, CreationContext cc)
        {
            var local = node.Name.LocalName;
            // Style tags attach no style sheet to any element in this stub, unlike Unity, which
            // applies the referenced sheet to the enclosing element. AttributeOverrides tags build
            // no element here; ApplyOverrides reads them from the Instance tag instead.
            if (local == "Template" || local == "Style" || local == "AttributeOverrides") return null;
            var bag = new UxmlAttributeBag();
            foreach (var a in node.Attributes())
            {
                if (!a.IsNamespaceDeclaration) bag.Set(a.Name.LocalName, a.Value);
            }
            VisualElement element;
            if (local == "Instance")
            {
                var container = new TemplateContainer((string)node.Attribute("template"));
                new VisualElement.UxmlTraits().Init(container, bag, cc);
                var templateName = (string)node.Attribute("template");
                if (templateName != null && templates.TryGetValue(templateName, out var template))
                {
                    template.CloneTree(container);
                }
                ApplyOverrides(node, container);
                element = container;
            }
            else
            {
                element = UxmlFactoryRegistry.Create(node.Name.NamespaceName, local, bag, cc);
            }
            if (element == null) return null;
            foreach (var child in node.Elements())
            {
                var built = Build(child, templates, cc);
                if (built != null) element.Add(built);
            }
            return element;
        }

        /// <summary>AttributeOverrides: sets text-like attributes on the named elements of an instance.</summary>
        private static void ApplyOverrides(XElement instance, VisualElement container)
        {
            foreach (var o in instance.Elements().Where(e => e.Name.LocalName == "AttributeOverrides"))
            {
                var elementName = (string)o.Attribute("element-name");
                if (elementName == null) continue;
                foreach (var target in container.Query<VisualElement>(elementName).ToList())
                {
                    foreach (var a in o.Attributes())
                    {
                        if (a.IsNamespaceDeclaration || a.Name.LocalName == "element-name") continue;
                        // This stub overrides only text, label and tooltip and drops every other
                        // attribute. Unity applies any attribute that the target element's traits
                        // read.
                        if (a.Name.LocalName == "text" && target is TextElement te) te.text = a.Value;
                        else if (a.Name.LocalName == "label" && target is IBaseFieldLabel field) field.SetLabel(a.Value);
                        else if (a.Name.LocalName == "tooltip") target.tooltip = a.Value;
                    }
                }
            }
        }
    }

    internal interface IBaseFieldLabel
    {
        void SetLabel(string label);
    }

    /// <summary>Finds the UXML factory of a tag among the VisualElement types of the loaded assemblies.</summary>
    internal static class UxmlFactoryRegistry
    {
        private static Dictionary<string, IUxmlFactory> s_ByQualifiedName;
        private static Dictionary<string, IUxmlFactory> s_ByName;

        public static VisualElement Create(string xmlNamespace, string localName, IUxmlAttributes bag, CreationContext cc)
        {
            Build();
            var qualified = string.IsNullOrEmpty(xmlNamespace) ? localName : xmlNamespace + "." + localName;
            if (s_ByQualifiedName.TryGetValue(qualified, out var factory) || s_ByQualifiedName.TryGetValue(localName, out factory))
            {
                return factory.Create(bag, cc);
            }
            var simple = localName.Substring(localName.LastIndexOf('.') + 1);
            if (s_ByName.TryGetValue(simple, out factory)) return factory.Create(bag, cc);
            Debug.LogWarning($"UXML element type '{qualified}' is unknown; a plain VisualElement stands in for it");
            var ve = new VisualElement();
            new VisualElement.UxmlTraits().Init(ve, bag, cc);
            return ve;
        }

        private static void Build()
        {
            if (s_ByQualifiedName != null) return;
            var byQualified = new Dictionary<string, IUxmlFactory>();
            var byName = new Dictionary<string, IUxmlFactory>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (!typeof(VisualElement).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters) continue;
                    var factory = FactoryOf(type);
                    if (factory == null) continue;
                    byQualified[factory.uxmlQualifiedName] = factory;
                    if (!byName.ContainsKey(factory.uxmlName) || type.Namespace == "UnityEngine.UIElements") byName[factory.uxmlName] = factory;
                }
            }
            s_ByName = byName;
            s_ByQualifiedName = byQualified;
        }

        private static IUxmlFactory FactoryOf(Type type)
        {
            foreach (var nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (typeof(IUxmlFactory).IsAssignableFrom(nested) && !nested.IsAbstract && !nested.ContainsGenericParameters && nested.GetConstructor(Type.EmptyTypes) != null)
                {
                    var factory = (IUxmlFactory)Activator.CreateInstance(nested);
                    if (factory.uxmlType == type) return factory;
                }
            }
            return null;
        }
    }
}
