/*
 * Lists three modes a split button can take: Split, Dropdown or plain Button.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls.SplitButton
{
    public enum SplitButtonMode
    {
        Split,
        Dropdown,
        Button
    }
}
