using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DalreLor
{
    /// <summary>
    /// A block library file: named blocks, each with its data. Import copies a block into the
    /// drawing's block table under an internal name; Export writes a drawing block into the file.
    /// </summary>
    public class BlkLib
    {
        private string m_path;
        private bool m_write;
        private DNode m_blocks;

        /// <summary>The drawing's block definitions, by internal name.</summary>
        internal static DNode DrawingBlocks => Module1.Store("DWG\u001fBLOCKS");

        private static DNode Load(string path)
        {
            if (!File.Exists(path))
                return DNode.Dir();
            var root = Data.FromXml(XElement.Load(path));
            return root.IsDir ? root : DNode.Dir();
        }

        private static void Save(string path, DNode blocks)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            Data.ToXml(null, blocks).Save(path);
        }

        /// <summary>Opens the library file; a missing file is an empty library.</summary>
        public bool Open(string path, bool write)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            m_path = path;
            m_write = write;
            m_blocks = Load(path);
            return true;
        }

        /// <summary>Closes the library, writing it when it was opened for writing.</summary>
        public void Close()
        {
            if (m_blocks != null && m_write)
                Save(m_path, m_blocks);
            m_blocks = null;
        }

        public List<string> GetBlockNames()
        {
            return m_blocks == null ? new List<string>() : m_blocks.Children.Select(c => c.Key).ToList();
        }

        public bool Rename(string name, string newName)
        {
            var b = m_blocks?.Child(name);
            if (b == null || string.IsNullOrEmpty(newName) || m_blocks.Child(newName) != null)
                return false;
            int i = m_blocks.Children.FindIndex(c => ReferenceEquals(c.Value, b));
            b.Name = newName;
            m_blocks.Children[i] = new KeyValuePair<string, DNode>(newName, b);
            return true;
        }

        public bool DeleteBlock(string name)
        {
            return m_blocks != null && m_blocks.Remove(new[] { name });
        }

        /// <summary>Copies the block name of the library file into the drawing and gives its
        /// internal name there (a free one), or null where the file has no such block.</summary>
        public static string Import(string name, string libPath)
        {
            var src = Load(libPath).Child(name);
            if (src == null)
                return null;
            var dwg = DrawingBlocks;
            lock (dwg)
            {
                string internalName = "*B_" + name;
                for (int i = 2; dwg.Child(internalName) != null; i++)
                    internalName = "*B_" + name + "_" + i;
                dwg.Make(new[] { internalName }).Assign(src);
                return internalName;
            }
        }

        /// <summary>Writes the drawing block internalName into the library file as name,
        /// replacing a block of that name.</summary>
        public bool Export(string internalName, string libPath, string name)
        {
            if (string.IsNullOrEmpty(libPath) || string.IsNullOrEmpty(name))
                return false;
            var dwg = DrawingBlocks;
            DNode src;
            lock (dwg)
                src = dwg.Child(internalName ?? "")?.Clone() ?? DNode.Dir();
            var blocks = Load(libPath);
            blocks.Make(new[] { name }).Assign(src);
            Save(libPath, blocks);
            return true;
        }
    }
}
