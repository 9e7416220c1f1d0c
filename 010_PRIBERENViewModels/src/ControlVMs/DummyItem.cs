/*
 * Immutable item holding a name, a selectable flag and an icon, all set once in the constructor
 * and with no behaviour of its own.
 */
using System.Drawing;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class DummyItem
    {
        public DummyItem(string name, bool isSelectable, Icon dummyIcon)
        {
            Name = name;
            IsSelectable = isSelectable;
            DummyIcon = dummyIcon;
        }

        public string Name { get; }

        public bool IsSelectable { get; }

        public Icon DummyIcon { get; }
    }
}
