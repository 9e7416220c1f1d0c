/*
 * Lists the kinds of quantity a text box holds, from length through modified volume, or
 * NotSpecified.
 */
using Control = System.Windows.Controls.UserControl;

namespace PRIBEREN.Views.Controls
{
    public enum TextBoxContentType
    {
        NotSpecified,
        Length,
        Weight,
        Area,
        ModifiedArea,
        Volume,
        ModifiedVolume
    };
}
