using System.Windows.Controls;
using PRIBEREN.ViewModels.CommandVMs.CutBar;

namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for CutBarsView.xaml
    /// </summary>
    public partial class CutBarsView : CommandView
    {
        #region Constructors

        /// <summary>
        /// The cut bars panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public CutBarsView()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// The cut classes chosen in the list are the ones the settings show and change.
        /// </summary>
        private void CutClassesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is CutBarsVM vm) || vm.SelectedCutClasses == null)
            {
                return;
            }
            foreach (CutClassWithNotch item in e.RemovedItems)
            {
                vm.SelectedCutClasses.Remove(item);
            }
            foreach (CutClassWithNotch item in e.AddedItems)
            {
                vm.SelectedCutClasses.Add(item);
            }
        }
    }
}
