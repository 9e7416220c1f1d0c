/*
 * A named, bindable list entry: the name is fixed at construction and returned by ToString, while
 * Content and IsVisible raise change notifications only when the assigned value differs from the
 * current one.
 */
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class BlockListItem : BaseVM
    {
        private BlockListItemContentType _Content;

        /// <summary>
        /// Items start visible until code in this assembly sets IsVisible to false.
        /// </summary>
        private System.Boolean _IsIsVisible = true;

        internal BlockListItem(System.String name)
        {
            Name = name;
        }

        public System.String Name { get; }

        public BlockListItemContentType Content
        {
            get => _Content;
            set
            {
                if (_Content != value)
                {
                    _Content = value;
                    NotifyPropertyChanged(nameof(Content));
                }
            }
        }

        public System.Boolean IsVisible
        {
            get => _IsIsVisible;
            // Bindings can read visibility, but only code inside this assembly can change it.
            internal set
            {
                if (_IsIsVisible != value)
                {
                    _IsIsVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public override System.String ToString()
        {
            return Name;
        }
    }
}
