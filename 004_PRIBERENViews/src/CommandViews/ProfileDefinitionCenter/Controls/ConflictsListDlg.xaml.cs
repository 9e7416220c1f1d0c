/*
 * Code-behind for a user control that routes button clicks to the clicked button's bound command.
 */
using System.Windows;
using System.Windows.Controls;
namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Controls
{
	/// <summary>
	/// ConflictsListDlg.xaml 的交互逻辑
	/// </summary>
	public partial class ConflictsListDlg : UserControl
	{
		public ConflictsListDlg()
		{
			InitializeComponent();
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			if (button == null)
			{
				return;
			}
			// The command runs only if CanExecute accepts the same CommandParameter it will then
			// receive.
			if (button.Command.CanExecute(button.CommandParameter))
			{
				button.Command.Execute(button.CommandParameter);
			}
		}
	}
}
