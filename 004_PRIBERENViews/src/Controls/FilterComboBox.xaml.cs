/*
 * Editable combo box that filters its items as the user types. Text edits are watched through a
 * property descriptor, stored in SearchText, and then the collection's default view is refreshed.
 * When ItemsSource is set, that view's Filter is replaced by one that combines any existing filter
 * with a case-insensitive substring match on each item's ToString. Choosing an item clears the
 * search, and _DisableSearch keeps the text change that selection causes from starting a new
 * search.
 */
namespace PRIBEREN.Views.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public partial class FilterComboBox : ComboBox
    {
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
            nameof(PlaceholderText), typeof(string), typeof(FilterComboBox), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty PlaceholderForegroundProperty = DependencyProperty.Register(
            nameof(PlaceholderForeground), typeof(Brush), typeof(FilterComboBox), new FrameworkPropertyMetadata(Brushes.Red));

        private static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            nameof(SearchText), typeof(string), typeof(FilterComboBox), new PropertyMetadata(string.Empty));

        private static readonly DependencyProperty SortingPropertyProperty = DependencyProperty.Register(
            nameof(SortingProperty), typeof(string), typeof(FilterComboBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// True only while a selection change is being handled, so OnTextChanged ignores the text
        /// that the selection writes.
        /// </summary>
        private bool _DisableSearch;

        /// <summary>
        /// The filter the view had before this control wrapped it, kept so it can be put back when
        /// ItemsSource changes.
        /// </summary>
        private Predicate<object> _PreviousFilter;

        /// <summary>
        /// The filter installed on the view, compared by reference later to tell whether it is
        /// still this control's own.
        /// </summary>
        private Predicate<object> _CombinedFilter;

        public FilterComboBox()
        {
            this.InitializeComponent();
            this.IsEditable = true;
            // Turns off the built-in text search so typing does not select items; filtering takes
            // its place.
            this.IsTextSearchEnabled = false;
            // The Text property has no change event on ComboBox, so changes are watched through
            // the property descriptor while loaded; it is removed on unload, as it refers to this instance.
            DependencyPropertyDescriptor dp = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(FilterComboBox));
            this.Loaded += (s, e) =>
            {
                // Removing before adding keeps a single subscription when Loaded fires more than
                // once.
                dp.RemoveValueChanged(this, this.OnTextChanged);
                dp.AddValueChanged(this, this.OnTextChanged);
            };
            this.Unloaded += (s, e) => dp.RemoveValueChanged(this, this.OnTextChanged);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if(_DisableSearch)
            {
                return;
            }

            // Drops the previous selection and opens the list so the matches for the typed text
            // are visible.
            this.SelectedItem = null;
            this.IsDropDownOpen = true;
            SearchText = this.Text;
            RefreshFilter();
        }

        public string PlaceholderText
        {
            get
            {
                return (string)this.GetValue(PlaceholderTextProperty);
            }

            set
            {
                this.SetValue(PlaceholderTextProperty, value);
            }
        }

        public Brush PlaceholderForeground
        {
            get
            {
                return (Brush)this.GetValue(PlaceholderForegroundProperty);
            }

            set
            {
                this.SetValue(PlaceholderForegroundProperty, value);
            }
        }

        public string SearchText
        {
            get
            {
                return (string)this.GetValue(SearchTextProperty);
            }

            set
            {
                this.SetValue(SearchTextProperty, value);
            }
        }

        public string SortingProperty
        {
            get
            {
                return (string)this.GetValue(SortingPropertyProperty);
            }

            set
            {
                this.SetValue(SortingPropertyProperty, value);
            }
        }

        public ICollectionView ItemsCollectionView { get; private set; }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            // Captured before the fields are overwritten so the old view can be restored below.
            Predicate<object> oldCombinedFilter = this._CombinedFilter;
            Predicate<object> oldPreviousFilter = this._PreviousFilter;
            if(newValue != null)
            {
                this.ItemsCollectionView = CollectionViewSource.GetDefaultView(newValue);
                if (!string.IsNullOrEmpty(this.SortingProperty))
                {
                    // Sorting is added only if SortingProperty is already set when the items
                    // source arrives.
                    ItemsCollectionView.SortDescriptions.Add(new SortDescription(SortingProperty, ListSortDirection.Ascending));
                }
                // The existing filter is held in a local so the combined lambda keeps calling it
                // even after the fields change.
                Predicate<object> previousFilter = this.ItemsCollectionView.Filter;
                this._PreviousFilter = previousFilter;
                this._CombinedFilter = item => (previousFilter == null || previousFilter(item)) && this.FilterPredicate(item);
                this.ItemsCollectionView.Filter = this._CombinedFilter;
            }
            else
            {
                this.ItemsCollectionView = null;
            }

            if(oldValue != null)
            {
                ICollectionView oldView = CollectionViewSource.GetDefaultView(oldValue);
                // The old filter is restored only if the view still holds this control's filter,
                // so a filter that someone else installed later is left alone.
                if (oldCombinedFilter != null && oldView.Filter == oldCombinedFilter)
                {
                    oldView.Filter = oldPreviousFilter;
                }
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Hides null items and shows items whose text is empty; when the search is empty, all
        /// items show. Otherwise it matches substrings case-insensitively, so the search "AB" shows
        /// the item "Cable".
        /// </summary>
        private bool FilterPredicate(object value)
        {
            if (value == null)
            {
                return false;
            }

            if (value.ToString().Length == 0)
            {
                return true;
            }
            else if (this.SearchText.ToString().Length == 0)
            {
                return true;
            }

            return value.ToString().ToLower().Contains(this.SearchText.ToLower());
        }

        private void ClearFilter()
        {
            this.SearchText = string.Empty;
            this.RefreshFilter();
        }

        private void RefreshFilter()
        {
            if (this.ItemsSource == null)
            {
                return;
            }

            // Refresh reruns the combined filter with the current SearchText.
            this.ItemsCollectionView = CollectionViewSource.GetDefaultView(this.ItemsSource);
            this.ItemsCollectionView.Refresh();
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Base handling can write the chosen item's text into Text; the flag keeps that from
            // reopening the list and clearing the selection, and finally resets it even if
            // something throws.
            this._DisableSearch = true;
            try
            {
                base.OnSelectionChanged(e);
                ClearFilter();
            }
            finally
            {
                this._DisableSearch = false;
            }
        }

        private TextBox EditableTextBox
        {
            get { return (TextBox)GetTemplateChild("PART_EditableTextBox"); }
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            // Puts the caret at the end of the text with nothing selected, so the next keystroke
            // adds to the text instead of replacing it.
            this.EditableTextBox.Select(Text.Length, 0);
            base.OnDropDownOpened(e);
        }
    }
}
