/*
 * Handlers for templates in this resource dictionary that drive in-place editing of tree items,
 * list box parts and bar part grid rows. Presses outside any item switch the attached edit-mode
 * flags off, and the Edit menu item switches a list box on. Right-click handlers decide whether a
 * press reaches the context menu or is consumed.
 */
using PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Behaviors;
using System.Windows;
using System.Windows.Controls;
using PRIBEREN.Views.Extensions;
using PRIBEREN.Views.Controls;
using System.Windows.Input;
namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Dicts
{
	/// <summary>
	/// ProfileDefCenterDict.xaml 的交互逻辑
	/// </summary>
	public partial class ProfileDefCenterDict : ResourceDictionary
	{
		public ProfileDefCenterDict()
		{
			InitializeComponent();
		}

		#region 断开tree item中选中部分编辑绑定
		private void LibraryTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press outside every TreeViewItem, such as on blank tree space, ends in-place edit
			// mode on the enclosing TreeView.
			if (((DependencyObject)e.OriginalSource).FindParent<TreeViewItem>() == null)
			{
				TreeView tv = (e.OriginalSource as DependencyObject).FindParent<TreeView>();
				if (tv != null)
				{
					InPlaceEditTreeViewItem.SetIsInPlaceEditMode(tv, false);
				}
			}
		}
		#endregion

		#region part编辑前处理
		/// <summary>
		/// Part Edit菜单点击事件
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// PlacementTarget is the element the context menu was opened on, so edit mode is set
			// on the ListBox containing it.
			FrameworkElement ObjSource = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget as FrameworkElement;

			if (ObjSource != null)
			{
				SetListBoxItemEditMode(ObjSource, true);
			}
		}

		/// <summary>
		/// Part ListBox区域单击消息
		/// </summary>
		private void PartListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (((DependencyObject)e.OriginalSource).FindParent<ListBoxItem>() == null)
			{
				SetListBoxItemEditMode(e.OriginalSource, false);
			}
		}

		/// <summary>
		/// DataGrid区域单击消息
		/// </summary>
		private void BarPartDataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (((DependencyObject)e.OriginalSource).FindParent<DataGridRow>() == null)
			{
				// The grid is cleared only when the press hit its ScrollViewer directly, that is,
				// empty space; the pending edit is committed before selection is cleared.
				if (e.OriginalSource is ScrollViewer)
				{
					DataGrid dataGrid = sender as DataGrid;
					dataGrid.CommitEdit();
					dataGrid.UnselectAll();
				}
			}
		}

		private void SetListBoxItemEditMode(object depObj, bool isInEditMode)
		{
			System.Windows.Controls.ListBox listBox = (depObj as DependencyObject).FindParent<System.Windows.Controls.ListBox>();
			if (listBox != null)
			{
				InPlaceEditListBoxItem.SetIsInEditMode(listBox, isInEditMode);
			}
		}

		private void PartEditableTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			TextBox aTextBox = sender as TextBox;
			// 未被折叠的part进入编辑状态，设置焦点和全选
			if (aTextBox.IsVisible)
			{
				aTextBox.Focus();
				aTextBox.SelectAll();
			}
		}

		/// <summary>
		/// DataGridRow区域右键消息
		/// </summary>
		private void ListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The press passes only when it lands on or inside the read-only part text block, or
			// inside the box named PreViewBox; every other right press on the item is marked
			// handled.
			GeometryPreviewBox2D preViewBoxBase = (e.OriginalSource as DependencyObject).FindParent<GeometryPreviewBox2D>();
			TextBlock textBlock = e.OriginalSource as TextBlock;
			// 点击只读的文本框
			if (null != textBlock && textBlock.Name == "NonEditablePartTextBlock")
			{
				return;
			}
			// 点击只读的文本控件
			TextBlock nonEditableTextBlock = (e.OriginalSource as DependencyObject).FindParent<TextBlock>();
			// 点击预览框
			if (null != preViewBoxBase&& preViewBoxBase.Name == "PreViewBox")
			{
				return;
			}
			// 点击的是只读的文本块
			if (null != nonEditableTextBlock && nonEditableTextBlock.Name == "NonEditablePartTextBlock")
			{
				return;
			}
			e.Handled = true;
		}

		#endregion
		#region BarPart datagrid

		private void BarPartDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			DataGridRow dataGridRow = sender as DataGridRow;
			if (dataGridRow == null)
			{
				return;
			}
			// Only an unselected row is handled here; a right click on a selected row falls
			// through untouched.
			if (dataGridRow.IsSelected == false)
			{
				ContextMenu contextMenu;
				TextBlock textBlock = e.OriginalSource as TextBlock;
				// 右键只读文本控件
				if (null != textBlock&&textBlock.Name== "NonEditableTextBox")
				{
					// Right-clicking the read-only text makes its row the single selection instead
					// of opening the menu.
					DataGrid dataGrid = (sender as DependencyObject).FindParent<DataGrid>();
					dataGrid?.UnselectAll();
					DataGridRow dataGridRowParent = (e.OriginalSource as DependencyObject).FindParent<DataGridRow>();
					if (null != dataGridRowParent)
					{
						dataGridRowParent.IsSelected = true;
					}
					return;
				}

				// 处理itemcontainerstyle
				DataGrid parentDataGrid = dataGridRow.FindParent<DataGrid>();
				// Otherwise the grid's own context menu opens with the grid as placement target,
				// and the event is consumed.
				contextMenu = parentDataGrid.ContextMenu;
				contextMenu.IsOpen = true;
				contextMenu.PlacementTarget = parentDataGrid;
				e.Handled = true;
			}
		}

		private void BarPartDataGrid_GotFocus(object sender, RoutedEventArgs e)
		{
			DataGrid dataGrid = sender as DataGrid;
			// An exact type comparison, so only a DataGridCell itself qualifies; an unselected
			// cell starts no edit.
			if (e.OriginalSource.GetType() == typeof(DataGridCell))
			{
				if ((e.OriginalSource as DataGridCell).IsSelected == false)
				{
					return;
				}
				// 获取单元格中的可编辑控件
				if (dataGrid.DataContext != null)
				{
					dataGrid.BeginEdit(e);
				}
				Control editableControl = (e.OriginalSource as DataGridCell).GetVisualChild<Control>();
				editableControl?.Focus();
			}
			// With no selected item, any edit in progress, including one just begun, is cancelled.
			if (dataGrid.SelectedItem == null)
			{
				dataGrid.CancelEdit();
			}
		}
		#endregion
	}
}
