/*
 * Enumerations shared by the command view models: block list item states, category item kinds,
 * construction shapes, export formats and form styles. Only CategoryItemType carries DataContract
 * and EnumMember attributes, so it alone takes part in data-contract serialization by member name.
 */
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public enum BlockListItemContentType
    {
        Ok,
        Used,
        NoCutLine,
    }

    [DataContract]
    public enum CategoryItemType
    {
        [EnumMember]
        None,
        [EnumMember]
        NormBar,
        [EnumMember]
        ParametricProfile,
        [EnumMember]
        CutClass,
        [EnumMember]
        Panel,
    }

    public enum ConstructionType
    {
        Straight,
        Arc,
        Wedge,
        Donut,
        Area,
        Line,
    }

    public enum ExportFormat
    {
        SAT,
        STEP,
        ECW,
        CW3d,
    }

    public enum FormType
    {
        Countour,
        Standard,
        Hatched,
        Lined,
        Filled,
    }
}
