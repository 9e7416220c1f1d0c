/*
 * Code-behind for a DockPanel that only loads its markup-defined content in the constructor.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Controls
{
	/// <summary>
	/// ProfileDefinitionPanel.xaml 的交互逻辑
	/// </summary>
	public partial class ProfileDefinitionPanel : DockPanel
	{
		public ProfileDefinitionPanel()
		{
			InitializeComponent();
		}
	}
}
