/*
 * Empty base type that machining export records, such as plane data, derive from.
 */
namespace PRIBEREN.Model.Machinings.Data
{
    public class MachiningExportData
    {
        public MachiningExportData()
        { }
    }
}
