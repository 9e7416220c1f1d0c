using System.Linq;

namespace PRIBEREN.Model
{
    /// <summary>
    /// definition of data contained in document and owned document defitions
    /// </summary>
    internal interface IModelProperty
    {
        /// <summary>
        /// indicates whether peroperty is written to definition not to document or its members.
        /// </summary>
        bool IsDefProp { get; }

        /// <summary>
        /// call this method to write property to model
        /// </summary>
        void Write();

        /// <summary>
        /// call this method to read property from model
        /// </summary>
        void Read();
    }
}
