using PRIBEREN.ViewModels.CommandVMs.Interfaces;

using System.Windows.Media;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// The characters of a name that match the search text; -1 for none. Colours left at their
    /// default let the view choose.
    /// </summary>
    public class SelectionRange : ISelectionRange
    {
        public SelectionRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }

        public bool DarkSkin { get; set; }

        public Color SelectionBackground { get; set; }

        public Color NormalBackground { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
