/*
 * Two drag-and-drop behaviors set up through attached properties. A TreeView marked as a drop
 * target asks its IFileDragDrop data context for the current folder and finds the folder under the
 * pointer from the TreeViewItem header. It shows a Move effect unless both folders are equal, and
 * on drop it hands the data to the view model. A ContentControl that wraps a ListBox or DataGrid
 * and is marked as a drag source starts a Move drag on a left-button press, but only if no item is
 * being edited and the press lands on an already selected row. The selected parts or bars of its
 * folder become the payload. The drag state lives in one shared, lazily created instance and is
 * cleared once DoDragDrop returns.
 */
using PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter;
using PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter.Interfaces;
using PRIBEREN.Views.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Behaviors
{
    public class FileDragDropHelper
    {
        #region File Drop Style
        /// <summary>
        /// Setting this to true on a TreeView is what turns it into a drop target: the change
        /// callback enables AllowDrop and wires the four drag events.
        /// </summary>
        public static readonly DependencyProperty IsFileDragDropEnabled =
        DependencyProperty.RegisterAttached(
        "IsFileDragDropEnabled", typeof(bool), // declare property for drop target.
        typeof(FileDragDropHelper), new PropertyMetadata(default(bool),
            IsFileDragDropEnabledChanged));

        public static int GetIsFileDragDropEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFileDragDropEnabled) ? 1 : 0;
        }

        public static void SetIsFileDragDropEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFileDragDropEnabled, value);
        }

        private static void IsFileDragDropEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;

            // Only TreeView targets get wired; other elements accept the property but gain no drop
            // behavior.
            TreeView treeView = d as TreeView;
            if (treeView != null)
            {
                treeView.AllowDrop = true;
                treeView.DragEnter += Treeview_DragEnter;
                treeView.DragLeave += Treeview_DragLeave;
                treeView.DragOver += Treeview_DragOver;
                treeView.Drop += Treeview_Drop;
            }
        }

        /// <summary>
        /// The source folder is the view model's current folder, and the target is the folder item
        /// under the pointer. The target is passed to SetTargetFolder even when it is null, while
        /// DropData runs only with a non-null target.
        /// </summary>
        private static void Treeview_Drop(object sender, DragEventArgs e)
        {
            IFileDragDrop viewModel = (sender as FrameworkElement).DataContext as IFileDragDrop;
            BarDefFolderVM sourceFolder = viewModel.GetCurrentFolder();
            BarDefFolderVM targetFolder = GetDropTarget(e);
            viewModel.SetTargetFolder(targetFolder);
            if (viewModel != null && targetFolder != null)
            {
                viewModel.DropData(e.Data, sourceFolder, targetFolder);
            }
        }

        /// <summary>
        /// The effect is recalculated on every move because it depends on which folder is under the
        /// pointer. Marking the event handled stops it from reaching ancestor handlers.
        /// </summary>
        private static void Treeview_DragOver(object sender, DragEventArgs e)
        {
            AdjustDropEffect(e);
            e.Handled = true;
        }

        private static void Treeview_DragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private static void Treeview_DragEnter(object sender, DragEventArgs e)
        {
            AdjustDropEffect(e);
            e.Handled = true;
        }

        /// <summary>
        /// Sets None when the folder under the pointer equals the view model's current folder, and
        /// Move otherwise. Example: while dragging from folder A, hovering over A gives None and
        /// hovering over B gives Move. With no IFileDragDrop context, or with the pointer over no
        /// folder item, Effects is left as WPF supplied it.
        /// </summary>
        private static void AdjustDropEffect(DragEventArgs e)
        {
            IFileDragDrop viewModel = (e.Source as FrameworkElement).DataContext as IFileDragDrop;
            BarDefFolderVM sourceFolder = viewModel?.GetCurrentFolder();
            BarDefFolderVM targetFolder = GetDropTarget(e);
            if (viewModel != null && targetFolder != null)
            {
                if (Object.Equals(targetFolder, sourceFolder))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Walks up from the hit element to the nearest TreeViewItem and takes its Header as the
        /// folder. It returns null when the pointer is over no item or when the header is not a
        /// BarDefFolderVM.
        /// </summary>
        private static BarDefFolderVM GetDropTarget(DragEventArgs e)
        {
            TreeViewItem dropTarget = (e.OriginalSource as DependencyObject).FindParent<TreeViewItem>();
            if (dropTarget != null)
            {
                return dropTarget.Header as BarDefFolderVM;
            }
            return null;
        }

        #endregion File Drop Style

        #region Bar + Part List Drag and Drop

        #region Instance Attached Dependency Properties and Value Changes

        /// <summary>
        /// A single instance holds all drag state, so every list or grid wired through IsDragSource
        /// shares these fields. Using the same instance also means the -= below removes exactly the
        /// delegate that += added.
        /// </summary>
        private static readonly Lazy<FileDragDropHelper> _Instance = new Lazy<FileDragDropHelper>(() => new FileDragDropHelper());
        private static FileDragDropHelper Instance => _Instance.Value;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(FileDragDropHelper), new PropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(DependencyObject element)
        {
            return (bool)element.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject element, bool value)
        {
            element.SetValue(IsDragSourceProperty, value);
        }

        /// <summary>
        /// Hooks the tunnelling preview press, which runs before the list or grid applies selection
        /// for the same click.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            UIElement control = element as UIElement;

            if (control == null)
                return;

            if (Object.Equals(e.NewValue, true))
                control.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
            else
                control.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
        }

        #endregion Instance Attached Dependency Properties and Value Changes

        #region Per Instance private members

        #region Mouse Down Event Handlers with In Place Editing check

        /// <summary>
        /// Snapshot of the folder's selected parts taken at press time; DoDragDrop sends parts when
        /// this is set and bars otherwise.
        /// </summary>
        private ICollection<PartVM> _DraggedParts = null;

        private ICollection<BarDefinitionVM> _DraggedBars = null;

        private ICollection<PartVM> _PartsMoving = null;

        private ISet<PRIBEREN.Model.Definitions.IBarDefinition> _BarsMoving = null;

        private bool _IsDragging = false;

        private Point _DragStart = new Point(0, 0);

        /// <summary>
        /// Matches MouseEventArgs.GetPosition, so the hit test can ask for the pointer position
        /// relative to each candidate row container.
        /// </summary>
        delegate Point GetPositionDelegate(IInputElement element);

        private DependencyObject _ClickedObjectAtDragStart = null;

        /// <summary>
        /// The list or grid found inside the pressed ContentControl. At most one of the two is
        /// non-null, and it decides both the hit-test overload and the control passed to
        /// DragDrop.DoDragDrop.
        /// </summary>
        ListBox listBox;

        DataGrid dataGrid;

        BarDefFolderVM _DragFolder = null;

        private Point _CurrentMousePosition = new Point();

        /// <summary>
        /// Decides on every left press whether to start a drag. Because the preview event runs
        /// before selection changes, SelectedItems still holds the earlier selection, and a drag
        /// starts only if the row under the pointer is already part of it.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Content that is neither a ListBox nor a DataGrid leaves both fields null, so
            // currentIndex stays -1 and no drag starts.
            ContentControl listContentControl = (sender as ContentControl);
            listBox = listContentControl.Content as ListBox;
            dataGrid = listContentControl.Content as DataGrid;

            // Check if entire list is in edit mode then dont start drag event
            if (sender is ContentControl)
            {
                // InPlaceEditListBoxItem sets IsInEditMode on the ListBox; while it is set, a
                // press belongs to the text editor and not to a drag.
                if (listBox != null && InPlaceEditListBoxItem.GetIsInEditMode(listBox))
                {
                    return;
                }
                else if (dataGrid != null)
                {
                    // For a grid only the cell under the pointer matters: a press inside a cell
                    // that is being edited is left to the editor.
                    DataGridCell dataGridCell = (e.OriginalSource as DependencyObject).FindParent<DataGridCell>();

                    if (dataGridCell != null && dataGridCell.IsEditing)
                    {
                        return;
                    }
                }
            }

            _IsDragging = true;
            _DragStart = e.GetPosition(null);
            _ClickedObjectAtDragStart = e.OriginalSource as DependencyObject;

            // The folder comes from the ContentControl's DataContext. Without a folder no payload
            // is captured, and DoDragDrop ends without dragging.
            _DragFolder = (sender as ContentControl).DataContext as BarDefFolderVM;

            //GET DRAGGED ITEMS
            if (_DragFolder != null && string.Equals((sender as ContentControl).Name, "PartContentControl"))
                _DraggedParts = _DragFolder.SelectedParts.ToList();
            else if (_DragFolder != null && string.Equals((sender as ContentControl).Name, "BarContentControl"))
                _DraggedBars = _DragFolder.SelectedBars.ToList();

            int currentIndex = -1;
            object test = null;
            // Serves as a set of the currently selected items; only the keys matter.
            Dictionary<object, string> selectedEntries = new Dictionary<object, string>();
            if (listBox != null)
            {
                currentIndex = GetCurrentIndex(e.GetPosition, listBox);
                // With nothing selected there is nothing to drag, and the press passes through
                // unchanged.
                if (listBox.SelectedItems.Count == 0)
                    return;

                foreach (object item in listBox.SelectedItems)
                {
                    selectedEntries[item] = null;
                }

                if (currentIndex != -1)
                    test = listBox.Items[currentIndex];
            }
            else if (dataGrid != null)
            {
                currentIndex = GetCurrentIndex(e.GetPosition, dataGrid);
                if (dataGrid.SelectedItems.Count == 0)
                    return;

                foreach (object item in dataGrid.SelectedItems)
                {
                    selectedEntries[item] = null;
                }

                if (currentIndex != -1)
                    test = dataGrid.Items[currentIndex];
            }

            // Example: rows A and B are selected and the press lands on row C. Here test is C,
            // which is not a key, so there is no drag and the click just selects C as usual. A
            // press on B finds B among the keys and goes on to start the drag.
            if (test != null)
                if (!selectedEntries.ContainsKey(test))
                    return;

            // A press outside any realized row, such as an empty area, a header, or a press before
            // containers exist, gives -1 and never starts a drag.
            if (currentIndex != -1)
                StartDragging(sender, e);
        }

        /// <summary>
        /// Linear scan that returns the first index whose container contains the pointer, or -1.
        /// Items without a container, such as ones virtualized out of view, are skipped.
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition, ListBox control)
        {
            int index = -1;
            for (int i = 0; i < control.Items.Count; ++i)
            {
                ListBoxItem item = GetListViewItem(i, control);
                if (item != null && IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Same scan as the ListBox overload, over DataGridRow containers.
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition, DataGrid control)
        {
            int index = -1;
            for (int i = 0; i < control.Items.Count; ++i)
            {
                DataGridRow item = GetListViewItem(i, control);
                if (item != null && IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private ListBoxItem GetListViewItem(int index, ListBox listBox)
        {
            // Until the generator has finished creating containers, every index reports no
            // container and the scan yields -1.
            if (listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        private DataGridRow GetListViewItem(int index, DataGrid dataGrid)
        {
            if (dataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return dataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        private bool IsMouseOverTarget(System.Windows.Media.Visual target, GetPositionDelegate getPosition)
        {
            // Bounds and pointer use the same coordinates: GetDescendantBounds measures the
            // target's subtree locally, and getPosition is asked relative to the same element.
            // Example: for a row with bounds (0,0)-(300,24), a pointer at (120,10) counts as a
            // hit, while one at (120,30) does not.
            System.Windows.Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }

        #endregion Mouse Down Event Handlers with In Place Editing check

        #region Initiate Drag and Drop

        /// <summary>
        /// Drags only while the press state is still armed and a list or grid was found; any other
        /// case clears the state.
        /// </summary>
        private void StartDragging(object sender, MouseEventArgs e)
        {
            //IF CONTENTCONTROL IS BEING DRAGGED
            ContentControl cc = sender as ContentControl;

            if (cc != null && listBox != null && _IsDragging)
            {
                DoDragDrop();
            }
            else if (cc != null && dataGrid != null && _IsDragging)
            {
                DoDragDrop();
            }
            else
            {
                StopDragging();
            }
        }

        /// <summary>
        /// DragDrop.DoDragDrop runs a modal loop that returns only after a drop or a cancel, so
        /// state is cleared after the whole operation, including the target's Drop handling. The
        /// DataObject carries the list instance itself, with Move as the only allowed effect.
        /// </summary>
        private void DoDragDrop()
        {
            if (_DraggedParts != null || _DraggedBars != null)
            {
                DataObject data = _DraggedParts != null ? new DataObject(_DraggedParts) : new DataObject(_DraggedBars);
                if (dataGrid != null)
                    DragDrop.DoDragDrop(dataGrid, data, DragDropEffects.Move);
                else if (listBox != null)
                    DragDrop.DoDragDrop(listBox, data, DragDropEffects.Move);
                this.StopDragging();
            }
            else
            {
                this.StopDragging();
                return;
            }
        }

        /// <summary>
        /// Resets every per-drag field so the next press starts from nothing.
        /// </summary>
        private void StopDragging()
        {
            _DraggedParts = null;
            _DraggedBars = null;
            _IsDragging = false;
            _PartsMoving = null;
            _BarsMoving = null;
            _DragFolder = null;
            _ClickedObjectAtDragStart = null;
        }
        #endregion Initiate Drag and Drop

        #endregion Per Instance private members

        #endregion Bar + Part List Drag and Drop
    }
}
