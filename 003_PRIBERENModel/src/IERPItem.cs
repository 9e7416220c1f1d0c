/*
 * Declares an ERP item that exposes the part it refers to.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    public interface IERPItem
    {
        IPart Source { get; }
    }



}
