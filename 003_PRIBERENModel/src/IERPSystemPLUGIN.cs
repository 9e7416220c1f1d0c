/*
 * Contract for an ERP system connection with init, connect and disconnect, item lookup, project
 * listing, order sending and validation.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    public interface IERPSystem
    {
        string Id();
        /// <summary>
        /// Init and Connect each return a bool and hand back a message through their out string.
        /// </summary>
        bool Init(out string ErrorMessageIfNok);
        bool Connect(out string ErrorMessageIfNok);
        void Disconnect();
        bool IsConnected();
        bool HasItemNumber(string itemNumber);
        string GetArticleLabel(string itemNumber);
        ItemNumber FindItem(string searchString, string category);
        ICollection<string> GetProjectNames();
        /// <summary>
        /// The order identifier is returned through the out parameter alongside the bool result.
        /// </summary>
        bool SendOrder(IERPProject erpProjects, out int orderID);
        ValidationResult Validate(IERPProject erpProjects, bool avoidInvalidArtikel = false);
    }
}
