/*
 * Declares two display modes for documents, Large and Detailed.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    public enum DocumentViewType
    {
        Large,
        Detailed
    }

}
