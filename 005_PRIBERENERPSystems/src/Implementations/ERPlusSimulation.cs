using PRIBEREN.Model.Definitions.Properties;
using System.Collections.Generic;

namespace PRIBEREN.ERPSystems.Implementations
{
    class ERPlusSimulation : PRIBEREN.Model.IERPSystem
    {
        public string Id() { return ""; }

        public bool Init(out string ErrorMessageIfNok)
        {
            ErrorMessageIfNok = "";
            return true;
        }

        public bool Connect(out string ErrorMessageIfNok)
        {
            ErrorMessageIfNok = "";
            return true;
        }

        public void Disconnect() { }

        /// <summary>
        /// Always reports connected, so callers that check IsConnected proceed in simulation.
        /// </summary>
        public bool IsConnected() { return true; }

        /// <summary>
        /// Generate simulated ItemNumber depending on arguments
        /// </summary>
        /// <param name="Param1">Either PIECE or PROFILE or PLATE or anything for the rest</param>
        /// <param name="Param2">Discarded argument</param>
        /// <returns>The appropriate ItemNumber from the two arguments.</returns>
        public ItemNumber FindItem(string Param1, string Param2)
        {
            // Example: "PROFILE" gives a ProfileItemNumber with the text "Profile(Simulation)".
            // Param2 never affects the result.
            ArticleQuantityType tQuantityTypeValue = GetQuantityType(Param1);

            switch (tQuantityTypeValue)
            {
                case ArticleQuantityType.Piece:
                    return new PieceItemNumber(tQuantityTypeValue.ToString() + "(Simulation)");
                case ArticleQuantityType.Profile:
                    return new ProfileItemNumber(tQuantityTypeValue.ToString() + "(Simulation)");
                case ArticleQuantityType.Plate:
                    return new PlanarItemNumber(tQuantityTypeValue.ToString() + "(Simulation)");
                // Unknown, empty and null kinds land here and yield a plain ItemNumber
                // "Undef(Simulation)".
                case ArticleQuantityType.Undef:
                    return new ItemNumber(tQuantityTypeValue.ToString() + "(Simulation)");
                default:
                    // Only reached by an enum value beyond the four handled above.
                    return ItemNumber.Empty;
            }
        }

        /// <summary>
        /// Convert string into a ERP item quantity type.
        /// </summary>
        /// <param name="articleItem">Either PIECE or PROFILE or PLATE or anything for the rest</param>
        /// <returns>A relevant type.</returns>
        private ArticleQuantityType GetQuantityType(string articleItem)
        {
            if (string.IsNullOrEmpty(articleItem))
            {
                return ArticleQuantityType.Undef;
            }

            // Matching is exact and case-sensitive, so "piece" or " PIECE" yields Undef.
            switch (articleItem)
            {
                case "PIECE":
                    return ArticleQuantityType.Piece;
                case "PROFILE":
                    return ArticleQuantityType.Profile;
                case "PLATE":
                    return ArticleQuantityType.Plate;
                default:
                    return ArticleQuantityType.Undef;
            }
        }

        public bool SendOrder(Model.IERPProject erpProjects, out int orderID)
        {
            orderID = 0;
            // Reports success with order id 0.
            return true;
        }

        public ICollection<string> GetProjectNames()
        {
            return new System.Collections.Generic.List<string> { "Simulation Project 1", "Simulation Project 2", "Simulation Project 3" };
        }

        public Model.ValidationResult Validate(Model.IERPProject erpProjects, bool avoidInvalidArtikel = false)
        {
            return new Model.ValidationResult { Status = Model.ResultStatus.OK };
        }

        /// <summary>
        /// Returns if the given item number is found in the ERP or not.
        /// This implementation always returns true.
        /// </summary>
        /// <param name="itemNumber">The item number of interest.</param>
        /// <returns>True if could find the item number, false otherwise</returns>
        public bool HasItemNumber(string itemNumber)
        {
            return true;
        }

        /// <summary>
        /// Returns a simulated label for the given item number.
        /// </summary>
        /// <param name="itemNumber">The item number of interest.</param>
        /// <returns>The simulated label.</returns>
        public string GetArticleLabel(string itemNumber)
        {
            if (string.IsNullOrEmpty(itemNumber))
            {
                // Null and empty both give "Empty label". Otherwise, for example, "A1" gives
                // "Label A1".
                return "Empty label";
            }

            return "Label " + itemNumber;
        }
    }
}
