// Stand-in for the ERP program ERPlus: its article list, project list and imported orders, kept as plain files next to the dll.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ERPlusNET.Data.Simple;

namespace ERPlusNET
{
    /// <summary>
    /// The ERP's data: articles.txt ("number;quantity type;label[;category]", quantity type 1 piece,
    /// 2 profile, 3 plate) and projects.txt ("number;name;completed 0/1") beside the dll; imported
    /// orders are stored as orders/&lt;order id&gt;.xml.
    /// </summary>
    internal static class ErpData
    {
        internal static string Folder
        {
            get { return Path.GetDirectoryName(typeof(ErpData).Assembly.Location); }
        }

        private static IEnumerable<string[]> ReadRows(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
                return Enumerable.Empty<string[]>();

            return File.ReadAllLines(path)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(';').Select(c => c.Trim()).ToArray());
        }

        internal static List<ArticleItem> ReadArticles()
        {
            return ReadRows("articles.txt")
                .Where(c => c.Length >= 3)
                .Select(c => new ArticleItem(c[0], int.Parse(c[1]), c[2], c.Length > 3 ? c[3] : string.Empty))
                .ToList();
        }

        internal static List<ProjectItem> ReadProjects()
        {
            return ReadRows("projects.txt")
                .Where(c => c.Length >= 3)
                .Select(c => new ProjectItem(c[0], c[1], c[2] == "1" || c[2].Equals("true", StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// Stores the order file under the next free order id and returns that id.
        /// </summary>
        internal static int StoreOrder(string orderFile)
        {
            string ordersFolder = Path.Combine(Folder, "orders");
            Directory.CreateDirectory(ordersFolder);

            int lastId = 0;
            foreach (string file in Directory.GetFiles(ordersFolder, "*.xml"))
            {
                int id;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id) && id > lastId)
                    lastId = id;
            }

            int orderId = lastId + 1;
            File.Copy(orderFile, Path.Combine(ordersFolder, orderId + ".xml"));
            return orderId;
        }
    }
}
