/*
 * Code-behind for a TreeView subclass that takes keyboard focus once initialized and exposes a
 * bindable LeftButtonCommand. A left-button press on the tree runs that command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Controls
{
	/// <summary>
	/// ProfileDefinitionTree.xaml 的交互逻辑
	/// </summary>
	public partial class ProfileDefinitionTree : TreeView
	{
		public static readonly DependencyProperty LeftButtonCommandProperty = DependencyProperty.Register("LeftButtonCommand", typeof(ICommand), typeof(ProfileDefinitionTree), new PropertyMetadata(null));

		public ProfileDefinitionTree()
		{
			this.InitializeComponent();
		}

		private void LibraryTree_Initialized(object sender, EventArgs e)
		{
			LibraryTree.Focus();
		}

		public ICommand LeftButtonCommand
		{
			get { return (ICommand)GetValue(LeftButtonCommandProperty); }
			set { SetValue(LeftButtonCommandProperty, value); }
		}

		private void LibraryTree_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// With no command bound the press is ignored; the command always receives null, never
			// the clicked item, and CanExecute is not checked first.
			if (LeftButtonCommand != null)
			{
				LeftButtonCommand.Execute(null);
			}
		}
	}
}
