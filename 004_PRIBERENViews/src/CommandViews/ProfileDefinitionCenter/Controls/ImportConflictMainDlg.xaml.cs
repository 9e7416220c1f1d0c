/*
 * Code-behind for a user control whose click handler hands each button click to the clicked
 * button's bound command.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Controls
{
	/// <summary>
	/// ImportConflictMainDlg.xaml 的交互逻辑
	/// </summary>
	public partial class ImportConflictMainDlg : UserControl
	{
		public ImportConflictMainDlg()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			// Clicks raised by anything other than a Button are ignored.
			if (button == null)
			{
				return;
			}
			if (button.Command.CanExecute(button.CommandParameter))
			{
				button.Command.Execute(button.CommandParameter);
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
		}
	}
}
