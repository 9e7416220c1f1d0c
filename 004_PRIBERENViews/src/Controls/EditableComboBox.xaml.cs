/*
 * An always-editable combo box that opens its drop-down while its text box holds any text and
 * closes it when the text is cleared. When a new items source arrives, it wraps the source in that
 * source's default collection view and can sort it ascending by a named property. Enter runs the
 * command attached through EnterBehavior before the combo box sees the key. The Text observer is
 * attached on Loaded and detached on Unloaded, so text-driven opening works only while the control
 * is in the visual tree.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.Views.Behaviors;

namespace PRIBEREN.Views.Controls
{
    public partial class EditableComboBox : ComboBox
    {
        public static readonly DependencyProperty EditingTextProperty = DependencyProperty.Register("EditingText", typeof(string), typeof(EditableComboBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register("PlaceholderText", typeof(string), typeof(EditableComboBox), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to a red brush for placeholder text unless a style or local value overrides it.
        /// </summary>
        public static readonly DependencyProperty PlaceholderForegroundProperty = DependencyProperty.Register("PlaceholderForeground", typeof(Brush), typeof(EditableComboBox), new FrameworkPropertyMetadata(Brushes.Red));

        /// <summary>
        /// The property name is read only when ItemsSource changes, so it must be set before the
        /// items source to have any effect.
        /// </summary>
        private static readonly DependencyProperty SortingPropertyProperty = DependencyProperty.Register("SortingProperty", typeof(string), typeof(EditableComboBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsNegativeValueValidProperty = DependencyProperty.Register("IsNegativeValueValid", typeof(bool), typeof(EditableComboBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsZeroValueValidProperty = DependencyProperty.Register("IsZeroValueValid", typeof(bool), typeof(EditableComboBox), new PropertyMetadata(true));

        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(EditableComboBox), new PropertyMetadata(null));

        public string EditingText
        {
            get
            {
                return (string)GetValue(EditingTextProperty);
            }
            set
            {
                SetValue(EditingTextProperty, value);
            }
        }

        public string PlaceholderText
        {
            get
            {
                return (string)GetValue(PlaceholderTextProperty);
            }
            set
            {
                SetValue(PlaceholderTextProperty, value);
            }
        }

        public Brush PlaceholderForeground
        {
            get
            {
                return (Brush)GetValue(PlaceholderForegroundProperty);
            }
            set
            {
                SetValue(PlaceholderForegroundProperty, value);
            }
        }

        public string SortingProperty
        {
            get
            {
                return (string)GetValue(SortingPropertyProperty);
            }
            set
            {
                SetValue(SortingPropertyProperty, value);
            }
        }

        public bool IsNegativeValueValid
        {
            get
            {
                return (bool)GetValue(IsNegativeValueValidProperty);
            }
            set
            {
                SetValue(IsNegativeValueValidProperty, value);
            }
        }

        public bool IsZeroValueValid
        {
            get
            {
                return (bool)GetValue(IsZeroValueValidProperty);
            }
            set
            {
                SetValue(IsZeroValueValidProperty, value);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return (ICommand)GetValue(AddCommandProperty);
            }
            set
            {
                SetValue(AddCommandProperty, value);
            }
        }

        /// <summary>
        /// Holds the default view of the current items source, or null once the source is removed,
        /// so callers can filter or refresh the same view the list displays.
        /// </summary>
        public ICollectionView ItemsCollectionView { get; private set; }

        public EditableComboBox()
        {
            InitializeComponent();
            // The control relies on a free-text box, and built-in text search is turned off so
            // typing does not jump the selection to a matching item.
            base.IsEditable = true;
            base.IsTextSearchEnabled = false;
            // ComboBox has no Text-changed event, so the property descriptor is used to observe
            // Text while loaded; it is removed on unload, as it refers to this instance.
            DependencyPropertyDescriptor dp = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(EditableComboBox));
            Loaded += (s, e) =>
            {
                // Removing the handler before adding it keeps a single subscription when Loaded
                // fires again after the control is re-parented.
                dp.RemoveValueChanged(this, OnTextChanged);
                dp.AddValueChanged(this, OnTextChanged);
            };
            Unloaded += (s, e) => dp.RemoveValueChanged(this, OnTextChanged);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Before the template is applied the text box is null, so the drop-down stays closed.
            // After that, the drop-down is open exactly while the typed text is non-empty.
            base.IsDropDownOpen = !string.IsNullOrEmpty(EditableTextBox?.Text);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            if (newValue != null)
            {
                ItemsCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(newValue);
                // Any value other than the empty string, null included, adds an ascending sort
                // description. For example, "Name" orders the items by their Name property, while
                // the empty default leaves the view in source order.
                if (SortingProperty != string.Empty)
                {
                    ItemsCollectionView.SortDescriptions.Add(new SortDescription(SortingProperty, ListSortDirection.Ascending));
                }
                else if (SortingProperty == null)
                {
                    ItemsCollectionView.SortDescriptions.Add(new SortDescription(null, ListSortDirection.Ascending));
                }
            }
            if (newValue == null)
            {
                ItemsCollectionView = null;
            }
            // The base handler runs after the view is prepared, so the items are regenerated with
            // the sort already in place.
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// This is looked up on each access and is null until the template is applied. The cast
        /// fails if the template's part is not a TextBox.
        /// </summary>
        private TextBox EditableTextBox => (TextBox)GetTemplateChild("PART_EditableTextBox");

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // CanExecute receives the combo box itself, while Execute receives the parameter
            // attached through EnterBehavior. The key is consumed only when the command actually
            // runs; otherwise Enter falls through to the normal ComboBox handling.
            if (e.Key == Key.Return)
            {
                ICommand command = EnterBehavior.GetCommand(this);
                if (command != null && command.CanExecute(this))
                {
                    command.Execute(EnterBehavior.GetCommandParameter(this));
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            // This places the caret after the last character with nothing selected, so further
            // typing appends to the text instead of replacing it. The length is taken from the
            // control's Text, not from the text box.
            if (!string.IsNullOrEmpty(EditableTextBox.Text))
            {
                EditableTextBox.Select(base.Text.Length, 0);
            }
            base.OnDropDownOpened(e);
        }
    }
}
