/*
 * Code-behind that only loads its XAML markup; finding Expanders and saving their open state to
 * the registry come from CommandView.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using PRIBEREN.Model;
using PRIBEREN.ViewModels.CommandVMs;

using DalreLor;
using PRIBEREN.NetMath;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for AppSettingsView.xaml
    /// </summary>
    public partial class AppSettingsView : CommandView
    {
        public AppSettingsView()
        {
            InitializeComponent();

        }
    }
}
