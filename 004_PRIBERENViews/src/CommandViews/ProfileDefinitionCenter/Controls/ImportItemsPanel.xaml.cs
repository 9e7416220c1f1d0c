/*
 * Code-behind for a panel that defines an attached ImportType property, defaulting to None, and
 * uses it to filter left-button presses. On an element marked Collapse, a press is marked handled
 * unless it landed on a Rectangle shape, so only that shape lets the press through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter;
namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Controls
{
	/// <summary>
	/// ImportItemsPanel.xaml 的交互逻辑
	/// </summary>
	public partial class ImportItemsPanel : UserControl
	{
		/// <summary>
		/// Attached rather than plain, so any element in the panel's markup can carry its own
		/// import kind.
		/// </summary>
		public static readonly DependencyProperty ImportTypeProperty = DependencyProperty.RegisterAttached("ImportType", typeof(ImportType), typeof(ImportItemsPanel), new PropertyMetadata(ImportType.None));

		public ImportItemsPanel()
		{
			InitializeComponent();
		}

		#region Attach文件
		private void ContentControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// An element that never had the value set yields None, so its presses are never marked
			// handled; for example, a Collapse element swallows a click on its text but not one on
			// its Rectangle.
			ImportType importType = GetImportType(sender as DependencyObject);

			// 点在collapse folder上不处理
			e.Handled = importType == ImportType.Collapse && !(e.OriginalSource is System.Windows.Shapes.Rectangle);
		}

		public static ImportType GetImportType(DependencyObject obj)
		{
			return (ImportType)obj.GetValue(ImportTypeProperty);
		}

		/// <summary>
		/// Marks an element's import kind, from markup or code.
		/// </summary>
		public static void SetImportType(DependencyObject obj, ImportType value)
		{
			obj.SetValue(ImportTypeProperty, value);
		}
		#endregion
	}
}
