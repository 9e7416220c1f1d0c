// Stand-in for ERPlus's data commands (ERPlusNET.App.Commands.IDataCommands): article and project look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using ERPlusNET.Data.Simple;

namespace ERPlusNET.App.Commands
{
    public interface IDataCommands
    {
        ArticleItem ShowInsertSingleArticle(string searchString, string category);

        ArticleItem GetArticleItem(string articleNumber);

        List<ProjectItem> GetAllProjects();
    }

    internal class DataCommands : CommandObject, IDataCommands
    {
        /// <summary>
        /// The ERP's article selection without a user: the first article of the given category
        /// (any, when empty) whose number or label contains the search text; null when none does.
        /// </summary>
        public ArticleItem ShowInsertSingleArticle(string searchString, string category)
        {
            string search = searchString ?? string.Empty;
            return ErpData.ReadArticles().FirstOrDefault(a =>
                (string.IsNullOrEmpty(category) || string.Equals(a.Category, category, StringComparison.OrdinalIgnoreCase)) &&
                (a.ArticleNumber.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                 a.ArticleLabel.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public ArticleItem GetArticleItem(string articleNumber)
        {
            return ErpData.ReadArticles().FirstOrDefault(a => a.ArticleNumber == articleNumber);
        }

        public List<ProjectItem> GetAllProjects()
        {
            return ErpData.ReadProjects();
        }
    }
}
