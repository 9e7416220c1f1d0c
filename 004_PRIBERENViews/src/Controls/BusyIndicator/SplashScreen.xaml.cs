/*
 * Contract for a splash screen that is told when loading has completed.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls.BusyIndicator
{
    public interface ISplashScreen
    {
        void LoadComplete();
    }
}
