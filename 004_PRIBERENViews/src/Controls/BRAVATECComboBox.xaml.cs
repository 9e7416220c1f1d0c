/*
 * Builds a combo box whose item list is rebuilt from several bound sources: the view items,
 * optionally passed through ViewItemConverter, then a group of commands and a group of secondary
 * commands, each group optionally headed by a converted dummy item and a separator. Selection is
 * mirrored in both directions between SelectedItem, which holds a BRAVATECComboBoxViewObject
 * wrapper, and SelectedObject, which holds that wrapper's Value. A change to any source property,
 * or a collection-changed event from a subscribed source, calls Refresh, which replaces
 * ItemsSource with a new collection. Rows that hold command tuples get a mouse handler that runs
 * the tuple's command on a left press.
 */
using DalreLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PRIBEREN.Views.Controls
{


    /// <summary>
    /// Logika interakcji dla klasy BRAVATECComboBox
    /// </summary>
    public partial class BRAVATECComboBox : ComboBox
    {

        #region dp

        /// <summary>
        /// SelectedObject is the unwrapped value; setting it selects the first view object in
        /// ItemsSource whose Value equals it.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(BRAVATECComboBox), new PropertyMetadata(null, OnSelectedObjectChanged));
        /// <summary>
        /// Item2 of each tuple is the command and Item3 its parameter; the code here reads no other
        /// tuple element.
        /// </summary>
        public static DependencyProperty CommandsProperty = DependencyProperty.Register("Commands", typeof(IEnumerable<Tuple<Message, ICommand, object, System.Drawing.Icon>>), typeof(BRAVATECComboBox), new FrameworkPropertyMetadata(null, OnCommandsChanged));
        /// <summary>
        /// Shares OnCommandsChanged with Commands, so both groups rebuild and resubscribe the same
        /// way.
        /// </summary>
        public static DependencyProperty SecondaryCommandsProperty = DependencyProperty.Register("SecondaryCommands", typeof(IEnumerable<Tuple<Message, ICommand, object>>), typeof(BRAVATECComboBox), new FrameworkPropertyMetadata(null, OnCommandsChanged));
        public static readonly DependencyProperty ViewItemsProperty = DependencyProperty.Register("ViewItems", typeof(IEnumerable), typeof(BRAVATECComboBox), new PropertyMetadata(null, OnViewItemsChanged));
        public static readonly DependencyProperty CommandsDummyProperty = DependencyProperty.Register("CommandsDummy", typeof(object), typeof(BRAVATECComboBox), new PropertyMetadata(null, OnCommandsDummyChanged));
        /// <summary>
        /// The property is registered under the name "SecondaryCmdDummy", and bindings must use
        /// that name, not the field name.
        /// </summary>
        public static readonly DependencyProperty DummyItemProperty = DependencyProperty.Register("SecondaryCmdDummy", typeof(object), typeof(BRAVATECComboBox), new PropertyMetadata(null, OnSecondaryCmdDummyItemChanged));
        /// <summary>
        /// Set while a command is queued on the dispatcher; presses that arrive before it runs are
        /// dropped.
        /// </summary>
        private bool _IsExecuting;
        /// <summary>
        /// No callback is registered, so NeedCmdMargin is only stored here and never triggers a
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty NeedCmdMarginProperty = DependencyProperty.Register("NeedCmdMargin", typeof(bool), typeof(BRAVATECComboBox), new PropertyMetadata(false));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }
        public IEnumerable<Tuple<Message, ICommand, object, System.Drawing.Icon>> Commands
        {
            get => (IEnumerable<Tuple<Message, ICommand, object, System.Drawing.Icon>>)GetValue(CommandsProperty);
            set => SetValue(CommandsProperty, value);
        }
        public IEnumerable<Tuple<Message, ICommand, object>> SecondaryCommands
        {
            get => (IEnumerable<Tuple<Message, ICommand, object>>)GetValue(SecondaryCommandsProperty);
            set => SetValue(SecondaryCommandsProperty, value);
        }
        public IEnumerable ViewItems
        {
            get => (IEnumerable)GetValue(ViewItemsProperty);
            set => SetValue(ViewItemsProperty, value);
        }
        public object CommandsDummy
        {
            get => GetValue(CommandsDummyProperty);
            set => SetValue(CommandsDummyProperty, value);
        }
        public object SecondaryCmdDummy
        {
            get => GetValue(DummyItemProperty);
            set => SetValue(DummyItemProperty, value);
        }

        /// <summary>
        /// Plain CLR properties, so assigning a converter does not call Refresh; it takes effect at
        /// the next rebuild. DummyItemConverter must be set whenever a dummy is set and its group
        /// is non-empty, because Refresh calls it without a null check.
        /// </summary>
        public IValueConverter DummyItemConverter { get; set; }
        public IValueConverter ViewItemConverter { get; set; }
        public bool NeedCmdMargin
        {
            get => (bool)GetValue(NeedCmdMarginProperty);
            set => SetValue(NeedCmdMarginProperty, value);
        }


        #endregion


        //Constructor
        public BRAVATECComboBox()
        {
            InitializeComponent();
            // Starts with an empty collection so that ItemsSource is never null when
            // OnSelectedObjectChanged queries it before the first Refresh.
            ItemsSource = new ObservableCollection<object>();
        }
        //Binding
        static BRAVATECComboBox()
        {
            // When a view-object wrapper is selected, its Value is pushed into SelectedObject with
            // SetCurrentValue, which leaves any binding on SelectedObject in place. Any other
            // selection, such as a command row, a dummy, a separator or null, leaves
            // SelectedObject unchanged. The write then calls OnSelectedObjectChanged, which
            // selects the first wrapper with an equal Value.
            SelectedItemProperty.OverrideMetadata(typeof(BRAVATECComboBox), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback((sender, e) => {
                    if (sender is BRAVATECComboBox x)
                    {
                        if (e.NewValue is BRAVATECComboBoxViewObject c)
                        {
                            x.SetCurrentValue(SelectedObjectProperty, c.Value);
                        }
                    }
                    
                })));
        }

        /// <summary>
        /// Containers for four-element command tuples and three-element secondary tuples get
        /// different handlers because each handler casts the DataContext to its own tuple type. Any
        /// other item gets no handler.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is ComboBoxItem combo_box_item && item is Tuple<Message, ICommand, object, System.Drawing.Icon>)
            {
                combo_box_item.PreviewMouseDown += ComboBoxItem_PreviewMouseDown;
            }
            else if (element is ComboBoxItem combo_box_item2 && item is Tuple<Message, ICommand, object>)
            {
                combo_box_item2.PreviewMouseDown += ComboBoxItem2_PreviewMouseDown;
            }

            base.PrepareContainerForItemOverride(element, item);
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BRAVATECComboBox x)
            {
                // For example, with wrappers whose Values are 1, 2, 3 and a new value of 2, the
                // second wrapper is selected; with a new value of 5, SelectedItem becomes null.
                x.SelectedItem = x.ItemsSource.OfType<BRAVATECComboBoxViewObject>().FirstOrDefault(item => object.Equals(item.Value, e.NewValue));
            }
        }
        private static void OnCommandsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is BRAVATECComboBox x)
            {
                x.Refresh();

                // Moving the subscription from the old collection to the new one keeps a single
                // live subscription per source. The weak event manager does not let the source
                // collection keep the control alive.
                if ((e.OldValue) is System.Collections.Specialized.INotifyCollectionChanged oldValue) System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(oldValue, x.OnCollectionChanged);
                if ((e.NewValue) is System.Collections.Specialized.INotifyCollectionChanged newValue) System.Collections.Specialized.CollectionChangedEventManager.AddHandler(newValue, x.OnCollectionChanged);
            }
        }
        private static void OnViewItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is BRAVATECComboBox x)
            {
                x.Refresh();
                if ((e.OldValue) is System.Collections.Specialized.INotifyCollectionChanged oldValue) System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(oldValue, x.OnCollectionChanged);
                if ((e.NewValue) is System.Collections.Specialized.INotifyCollectionChanged newValue) System.Collections.Specialized.CollectionChangedEventManager.AddHandler(newValue, x.OnCollectionChanged);
            }
        }
        private static void OnSecondaryCmdDummyItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateDummy(d, e);
        }
        private static void OnCommandsDummyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateDummy(d, e);
        }
        /// <summary>
        /// Both dummy properties share this path, so a dummy that is itself an observable
        /// collection also triggers rebuilds when it changes.
        /// </summary>
        private static void UpdateDummy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BRAVATECComboBox x)
            {
                x.Refresh();
                if ((e.OldValue) is System.Collections.Specialized.INotifyCollectionChanged oldValue) System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(oldValue, x.OnCollectionChanged);
                if ((e.NewValue) is System.Collections.Specialized.INotifyCollectionChanged newValue) System.Collections.Specialized.CollectionChangedEventManager.AddHandler(newValue, x.OnCollectionChanged);
            }
        }

        /// <summary>
        /// Any add, remove, move or reset in a subscribed source rebuilds the whole list.
        /// </summary>
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
        /// <summary>
        /// Rebuilds a new collection on every change and replaces ItemsSource, then re-selects the
        /// item matching SelectedObject. Converted view items that are not BRAVATECComboBoxViewObject are added as
        /// null.
        /// </summary>
        private void Refresh()
        {
            var collection = new ObservableCollection<object>();

            if (ViewItems != null)
            {
                if (ViewItemConverter != null)
                {
                    foreach (var x in ViewItems)
                    {
                        // The converter gets null for the target type, parameter and culture, so
                        // it must not depend on them.
                        collection.Add(ViewItemConverter.Convert(x, null, null, null) as BRAVATECComboBoxViewObject);
                    }
                }
                else
                {
                    foreach (var x in ViewItems)
                    {
                        collection.Add(x);
                    }
                }
            }

            // An empty group adds nothing, not even its dummy header. For example, view items [a,
            // b], Commands [c1] with CommandsDummy set, and empty SecondaryCommands give the list
            // a, b, header, separator, c1.
            if (Commands != null && Commands.Count() > 0)
            {
                if (CommandsDummy != null)
                {
                    // A converter result that is not a BRAVATECComboBoxDummyItem is added as a
                    // null entry.
                    collection.Add(DummyItemConverter.Convert(CommandsDummy, null, null, null) as BRAVATECComboBoxDummyItem);
                    collection.Add(new Separator());
                }
                foreach (var x in Commands)
                {
                    collection.Add(x);
                }
            }
            if (SecondaryCommands != null && SecondaryCommands.Count() > 0)
            {
                if (SecondaryCmdDummy != null)
                {
                    collection.Add(DummyItemConverter.Convert(SecondaryCmdDummy, null, null, null) as BRAVATECComboBoxDummyItem);
                    collection.Add(new Separator());
                }
                foreach (var x in SecondaryCommands)
                {
                    collection.Add(x);
                }
            }

            // Assigning a new collection regenerates the containers, so
            // PrepareContainerForItemOverride attaches the handlers again for the new items.
            ItemsSource = collection;
            // A null result here does not clear SelectedObject, because the SelectedItem callback
            // reacts only to wrappers.
            SelectedItem = collection.OfType<BRAVATECComboBoxViewObject>().FirstOrDefault(item => object.Equals(item.Value, SelectedObject));
        }
        private void ComboBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ComboBoxItem x)
            {
                if (x.DataContext is Tuple<Message, ICommand, object, System.Drawing.Icon> item)
                {
                    // Only a left-button press runs the command; other buttons pass through to
                    // normal combo box handling.
                    if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    {
                        CallCommand(item.Item2, item.Item3, e);
                    }
                }
            }
        }
        private void ComboBoxItem2_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ComboBoxItem x)
            {
                if (x.DataContext is Tuple<Message, ICommand, object> item)
                {
                    if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                    {
                        CallCommand(item.Item2, item.Item3, e);
                    }
                }
            }
        }
        /// <summary>
        /// Focus is cleared and the press is marked handled, so handlers that only see unhandled
        /// events skip it. The command is then queued on the dispatcher, so it runs after the
        /// current input event has finished.
        /// </summary>
        private void CallCommand(ICommand cmdItem, object cmdParam, MouseButtonEventArgs e)
        {
            Keyboard.Focus(null);
            e.Handled = true;
            if (!_IsExecuting)
            {
                _IsExecuting = true;
                Dispatcher.InvokeAsync(() =>
                {
                    // CanExecute is checked when the queued call runs, not at the time of the
                    // click.
                    if (cmdItem.CanExecute(cmdParam)) cmdItem.Execute(cmdParam);
                    _IsExecuting = false;
                });
            }
        }

    }


    /// <summary>
    /// Holds the immutable header data that DummyItemConverter is expected to produce for a command
    /// group.
    /// </summary>
    public class BRAVATECComboBoxDummyItem
    {
        public BRAVATECComboBoxDummyItem(string name, bool isSelectable, System.Drawing.Icon icon)
        {
            Name = name;
            IsSelectable = isSelectable;
            DummyIcon = icon;
        }

        public string Name { get; }
        public bool IsSelectable { get; }
        public System.Drawing.Icon DummyIcon { get; }
    }
}
