/*
 * A cloneable range from Start to End with selected and normal background colors and a dark-skin
 * flag.
 */
using System;
using System.Windows.Media;

namespace PRIBEREN.ViewModels.CommandVMs.Interfaces
{
    public interface ISelectionRange : ICloneable
    {
        int Start { get; }
        int End { get; }
        bool DarkSkin { get; }
        Color SelectionBackground { get; }
        Color NormalBackground { get; }
    }
}
