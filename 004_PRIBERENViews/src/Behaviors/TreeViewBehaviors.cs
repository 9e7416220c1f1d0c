/*
 * Two tree view helpers. TreeViewItemExpanded is an attached command property: once a command is
 * set on a TreeViewItem, expanding that item runs the command with its data context, but only
 * while that context reports a dummy child, which supports filling children on first expansion.
 * TreeViewSelectionBehavior keeps a TreeView's selection and a two-way bindable SelectedItem in
 * step in both directions, and it expands nodes that HierarchyPredicate relates to the selection.
 * A _modelHandled flag keeps the two directions from feeding back into each other, and a Loaded
 * event setter in the item container style handles containers generated later.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using PRIBEREN.ViewModels.CommandVMs.Interfaces;

namespace PRIBEREN.Views.Behaviors
{
    public static class TreeViewItemExpanded
    {
        #region Fields

        /// <summary>
        /// Specifies the command to run for a TreeViewItem.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(TreeViewItemExpanded), new PropertyMetadata(null, OnPropertyChanged));

        #endregion // Fields

        #region Methods

        /// <summary>
        /// Gets the Command dependency property value.
        /// </summary>
        /// <param name="obj">The object to retrieve the value from.</param>
        /// <returns>The value of the command property.</returns>
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        /// <summary>
        /// Sets the command property to the specified value.
        /// </summary>
        /// <param name="obj">The object to set the value to.</param>
        /// <param name="value">The value to set.</param>
        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Occurs when the command property gets a new value, this assigns an event handler for the Expanded event.
        /// </summary>
        /// <param name="depObj">The dependency object changed</param>
        /// <param name="e">The event data</param>
        private static void OnPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Only a TreeViewItem gets the handler; setting the property on any other element has
            // no effect.
            TreeViewItem element = depObj as TreeViewItem;
            if (element == null)
            {
                return;
            }

            if (!(e.NewValue is ICommand))
            {
                return;
            }

            if (e.NewValue != null)
            {
                element.Expanded += Item_Expanded;
            }
            else
            {
                element.Expanded -= Item_Expanded;
            }
        }

        /// <summary>
        /// Occurs when a TreeViewItem is expanded, this executes the command for an item that still holds a dummy child.
        /// </summary>
        /// <param name="sender">The TreeViewItem that the Expanded event is raised for.</param>
        /// <param name="e">The event data.</param>
        private static void Item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem element = sender as TreeViewItem;
            if (element == null)
            {
                return;
            }

            // If the data context does not implement IHasDummyChild, item stays null and the check
            // below skips the command entirely.
            IHasDummyChild item = null;
            if (element.DataContext is IHasDummyChild)
            {
                item = element.DataContext as IHasDummyChild;
                if (!item.HasDummyChild)
                {
                    return;
                }
            }
           
            ICommand command = GetCommand(element);
            if (command != null && item != null)
            {
                // A RoutedCommand is executed with the expanded item as its target, so command
                // bindings on that item or its ancestors can handle it; other commands get only
                // the parameter.
                if (command is RoutedCommand)
                {
                    (command as RoutedCommand).Execute(item, element);
                }
                else
                {
                    command.Execute(item); 
                }
            }
        }

        #endregion
    }

    public class TreeViewSelectionBehavior : Behavior<TreeView>
    {
        #region Properties

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(TreeViewSelectionBehavior),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));

        /// <summary>
        /// Called as predicate(selectedItem, nodeData); returning true expands that node, so it
        /// should hold for ancestors of the selected data.
        /// </summary>
        public static readonly DependencyProperty HierarchyPredicateProperty =
            DependencyProperty.Register(
                "HierarchyPredicate",
                typeof(IsChildOfPredicate),
                typeof(TreeViewSelectionBehavior),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// When true, the node holding the selected data is also expanded, which shows its own
        /// children.
        /// </summary>
        public static readonly DependencyProperty ExpandSelectedProperty =
            DependencyProperty.Register(
                "ExpandSelected",
                typeof(bool),
                typeof(TreeViewSelectionBehavior),
                new FrameworkPropertyMetadata(false));

        private readonly EventSetter _treeViewItemEventSetter;

        /// <summary>
        /// Set while the behavior itself changes item selection, so the SelectedItemChanged events
        /// those changes raise are not written back into SelectedItem.
        /// </summary>
        private bool _modelHandled;

        #endregion

        #region Methods

        /// <summary>
        /// Runs when SelectedItem changes, for example from the bound model. Example: the model
        /// sets SelectedItem to node C under B under A. The flag is raised, every generated
        /// container is visited, A and B expand through the predicate, and C is selected either now
        /// or when its container loads. The resulting TreeView selection event is ignored.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            TreeViewSelectionBehavior behavior = sender as TreeViewSelectionBehavior;

            if (behavior._modelHandled)
            {
                return;
            }

            if (behavior.AssociatedObject == null)
            {
                return;
            }
            
            behavior._modelHandled = true;
            behavior.UpdateAllTreeViewItems();
            behavior._modelHandled = false;
        }
        #endregion

        public delegate bool IsChildOfPredicate(object nodeA, object nodeB);
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        public IsChildOfPredicate HierarchyPredicate
        {
            get
            {
                return (IsChildOfPredicate)GetValue(HierarchyPredicateProperty);
            }
            set
            {
                SetValue(HierarchyPredicateProperty, value);
            }
        }

        public bool ExpandSelected
        {
            get
            {
                return (bool)GetValue(ExpandSelectedProperty);
            }
            set
            {
                SetValue(ExpandSelectedProperty, value);
            }
        }

        public TreeViewSelectionBehavior()
        {
            // A single EventSetter instance is kept so the same object can be found in the
            // container style and removed from it later.
            _treeViewItemEventSetter = new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnTreeViewItemLoaded));
        }

        private void UpdateTreeViewItem(TreeViewItem item, bool recurse)
        {
            // With nothing selected, the item is deselected, its children are visited when
            // recursing, and the method returns.
            if (SelectedItem == null)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }

                if (recurse)
                {
                    foreach (object subitemData in item.Items)
                    {
                        if (item.ItemContainerGenerator.ContainerFromItem(subitemData) is TreeViewItem subitem)
                        {
                            UpdateTreeViewItem(subitem, true);
                        }
                    }
                }

                return;
            }

            object itemData = item.DataContext;

            // Matching uses reference equality on object, so a distinct but equal data instance is
            // not treated as selected. An item that is already selected is left alone, so
            // selection and focus are not set again.
            if (SelectedItem == itemData && !item.IsSelected)
            {
                item.IsSelected = true;
                item.Focus();

                if (ExpandSelected)
                {
                    item.IsExpanded = true;
                }
            }
            else if (HierarchyPredicate?.Invoke(SelectedItem, itemData) ?? false)
            {
                // The predicate relates this node to the selection, so it is expanded; containers
                // for its children are then generated and handled by their own Loaded events.
                item.IsExpanded = true;
            }

            if (recurse)
            {
                foreach (object subitemData in item.Items)
                {
                    // ContainerFromItem gives no TreeViewItem for children whose containers are
                    // not generated yet, such as children under collapsed nodes; those are skipped
                    // here and handled once they load.
                    if (item.ItemContainerGenerator.ContainerFromItem(subitemData) is TreeViewItem subitem)
                    {
                        UpdateTreeViewItem(subitem, true);
                    }
                }
            }
        }

        private void UpdateAllTreeViewItems()
        {
            TreeView treeView = AssociatedObject;

            foreach (object itemData in treeView.Items)
            {
                if (treeView.ItemContainerGenerator.ContainerFromItem(itemData) is TreeViewItem item)
                {
                    UpdateTreeViewItem(item, true);
                }
            }
        }
        private void UpdateTreeViewItemStyle()
        {
            // If the tree has no container style, a new one is based on the implicit TreeViewItem
            // style in application resources, which keeps the default item look; if none is found,
            // the base is null.
            if (AssociatedObject.ItemContainerStyle == null)
            {
                var baseResourceKey = Application.Current?.TryFindResource(typeof(TreeViewItem));
                var newStyle = new Style(typeof(TreeViewItem), baseResourceKey as Style);
                AssociatedObject.ItemContainerStyle = newStyle;
            }

            // Keeps the Loaded setter from being added twice when a style already holds this
            // instance.
            if (AssociatedObject.ItemContainerStyle.Setters.Contains(_treeViewItemEventSetter))
            {
                return;
            }

            AssociatedObject.ItemContainerStyle.Setters.Add(_treeViewItemEventSetter);
        }

        /// <summary>
        /// Adding or removing root items re-runs the full pass over the containers that are already
        /// generated.
        /// </summary>
        private void OnTreeViewItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            UpdateAllTreeViewItems();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            if (_modelHandled)
            {
                return;
            }

            // With a null source collection, the selection is not pushed into SelectedItem.
            if (AssociatedObject.Items.SourceCollection == null)
            {
                return;
            }
            
            // Writes the newly selected data into SelectedItem, which the two-way binding passes
            // on; OnSelectedItemChanged then runs an update pass over the tree.
            SelectedItem = args.NewValue;
        }

        private void OnTreeViewItemLoaded(object sender, RoutedEventArgs args)
        {
            // Recursion is off because each descendant container raises its own Loaded event when
            // it is created.
            UpdateTreeViewItem((TreeViewItem)sender, false);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged += OnTreeViewItemsChanged;
            AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
            // The style setter is installed before the first pass. That pass runs under the flag,
            // so the initial selection is not reported back to SelectedItem.
            UpdateTreeViewItemStyle();
            _modelHandled = true;
            UpdateAllTreeViewItems();
            _modelHandled = false;
        }

        private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Deferred to Loaded priority so containers for the new data exist before the pass
            // runs; the delegate is queued on the current thread's dispatcher.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() => UpdateAllTreeViewItems(), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                // The setter is removed from whatever style the tree holds at this point,
                // including one created in UpdateTreeViewItemStyle.
                AssociatedObject.ItemContainerStyle?.Setters?.Remove(_treeViewItemEventSetter);
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
                ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged -= OnTreeViewItemsChanged;
                AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
            }
        }
    }
}
