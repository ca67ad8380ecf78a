// Stand-in for the back ends' databases and file storage: JSON documents and files in a data folder,
// seeded on first start from the small content shipped beside the server (Content/).
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public class Store
    {
        private static readonly JsonSerializerOptions s_Indented = new JsonSerializerOptions { WriteIndented = true };

        public string Root { get; }

        public Store(string root)
        {
            Root = Path.GetFullPath(root);
            CopyMissing(Path.Combine(AppContext.BaseDirectory, "Content"), Root);
        }

        /// <summary>A file of the data folder by its path relative to it, or null when it is missing or outside.</summary>
        public string File(string relativePath)
        {
            var path = Path.GetFullPath(Path.Combine(Root, relativePath));
            return path.StartsWith(Root + Path.DirectorySeparatorChar) && System.IO.File.Exists(path) ? path : null;
        }

        /// <summary>Reads a document, lets the action read or change it, and writes it back; one caller at a time.</summary>
        public T Update<T>(string name, Func<JsonObject, T> action)
        {
            lock (this)
            {
                var path = Path.Combine(Root, name + ".json");
                var document = System.IO.File.Exists(path) ? JsonNode.Parse(System.IO.File.ReadAllText(path)).AsObject() : new JsonObject();
                var result = action(document);
                System.IO.File.WriteAllText(path, document.ToJsonString(s_Indented));
                return result;
            }
        }

        public JsonObject Read(string name)
        {
            return Update(name, document => (JsonObject)document.DeepClone());
        }

        public string SaveFile(string relativePath, Stream content)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var file = System.IO.File.Create(path);
            content.CopyTo(file);
            return path;
        }

        private static void CopyMissing(string from, string to)
        {
            Directory.CreateDirectory(to);
            if (!Directory.Exists(from))
            {
                return;
            }
            foreach (var source in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, source));
                if (!System.IO.File.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    System.IO.File.Copy(source, target);
                }
            }
        }
    }
}
