// Stand-in for ERPlus's main commands (ERPlusNET.App.Commands.IMainCommands): the import of a piece list as an order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace ERPlusNET.App.Commands
{
    public interface IMainCommands
    {
        int ShowImportAthenaPieceList(string project, string fileName);
    }

    internal class MainCommands : CommandObject, IMainCommands
    {
        private static readonly Dictionary<string, int> _QuantityTypes = new Dictionary<string, int>
        {
            { "PIECE", 1 },
            { "PROFILE", 2 },
            { "PLATE", 3 },
        };

        /// <summary>
        /// Imports the piece list file (validated against the DTD its DOCTYPE names) into the
        /// given ERP project and returns the new order id, or 0 when the file is refused: an
        /// invalid file, a project other than the one given, an unknown or completed project, no
        /// item, or an item whose article number is unknown or of another quantity type ("0" is
        /// the placeholder for an item without article).
        /// </summary>
        public int ShowImportAthenaPieceList(string project, string fileName)
        {
            XDocument order;
            var errors = new List<string>();
            try
            {
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Parse,
                    ValidationType = ValidationType.DTD,
                    XmlResolver = new XmlUrlResolver(),
                };
                settings.ValidationEventHandler += (s, e) =>
                {
                    if (e.Severity == XmlSeverityType.Error)
                        errors.Add(e.Message);
                };
                using (var reader = XmlReader.Create(fileName, settings))
                {
                    order = XDocument.Load(reader);
                }
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is XmlSchemaException || e is UnauthorizedAccessException)
            {
                errors.Add(e.Message);
                order = null;
            }

            if (order != null && order.Root.Name != "PROJECTS")
                errors.Add("The root element is not PROJECTS");

            if (errors.Count == 0)
                errors.AddRange(CheckOrder(order, project));

            if (errors.Count > 0)
            {
                foreach (string error in errors)
                    Trace.WriteLine("ERPlus import of " + fileName + " refused: " + error);
                return 0;
            }

            return ErpData.StoreOrder(fileName);
        }

        private static IEnumerable<string> CheckOrder(XDocument order, string project)
        {
            var projects = order.Root.Elements("PROJECT").ToList();
            if (projects.Count != 1 || (string)projects[0].Attribute("label") != project)
            {
                yield return "The file does not hold exactly the project " + project;
                yield break;
            }

            var erpProject = ErpData.ReadProjects().FirstOrDefault(p => string.Equals(p.ProjectNumber, project, StringComparison.OrdinalIgnoreCase));
            if (erpProject == null)
                yield return "Unknown project " + project;
            else if (erpProject.Completed)
                yield return "The project " + project + " is completed";

            var articles = ErpData.ReadArticles();
            var items = projects[0].Descendants().Where(e => _QuantityTypes.ContainsKey(e.Name.LocalName)).ToList();
            if (items.Count == 0)
                yield return "The piece list is empty";

            foreach (var item in items)
            {
                string articleNumber = (string)item.Attribute("item");
                if (articleNumber == "0")
                    continue;

                var article = articles.FirstOrDefault(a => a.ArticleNumber == articleNumber);
                if (article == null)
                    yield return "Unknown article number '" + articleNumber + "' (" + item.Name + " " + (string)item.Attribute("label") + ")";
                else if (article.QuantityType != _QuantityTypes[item.Name.LocalName])
                    yield return "Article " + articleNumber + " is no " + item.Name + " article";
            }
        }
    }
}
