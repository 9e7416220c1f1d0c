// Stand-in for ERPlus's article record (ERPlusNET.Data.Simple.ArticleItem).
namespace ERPlusNET.Data.Simple
{
    public class ArticleItem
    {
        internal ArticleItem(string articleNumber, int quantityType, string articleLabel, string category)
        {
            ArticleNumber = articleNumber;
            QuantityType = quantityType;
            ArticleLabel = articleLabel;
            Category = category;
        }

        public string ArticleNumber { get; }

        /// <summary>
        /// 1 piece, 2 profile, 3 plate.
        /// </summary>
        public int QuantityType { get; }

        public string ArticleLabel { get; }

        internal string Category { get; }
    }
}
