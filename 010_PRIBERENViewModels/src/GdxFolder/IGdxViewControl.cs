using System.Windows.Input;
using System.Windows;
using PRIBEREN.ViewModels.Helpers;
using DalreLor;
using System.Drawing;
using Color = System.Drawing.Color;

namespace PRIBEREN.ViewModels.GdxFolder
{
    //   **************************  IGdxViewControl    **************************

    /// <summary>
    /// This interface supplies all necessary data for
    /// instantiating a control of th type ContentDesintationControl.
    /// This interface is only needed, because the ContentDesintationControl
    /// is an UI element, therefore the type of the interface is more abstrakt, 
    /// and not defined in the ViewModel.
    /// This is an exception
    /// </summary>
    public interface IGdxViewControl
    {
        ICommand CmdViewDirection { get; }

        ICommand CmdViewType { get; }

        /// <summary>
        /// This is a System.Drawing Color, not the WPF media Color used elsewhere.
        /// </summary>
        Color PreViewForegroundColor { get; }

        /// <summary>
        /// Settable, so the control can change the direction and the view model can read it back.
        /// </summary>
        ViewDirection CurrentViewDirection { get; set; }

        ViewType CurrentViewType { get; set; }

        /// <summary>
        /// The Gdx from DalreLor that is currently displayed.
        /// </summary>
        Gdx CurrentPreview { get; }

        /// <summary>
        /// Maps each view type to the visibility of its button.
        /// </summary>
        KeyValueMap<ViewType, Visibility> ViewModeVisibility { get; }

        /// <summary>
        /// Maps each view direction to the visibility of its button.
        /// </summary>
        KeyValueMap<ViewDirection, Visibility> ViewDirectionVisibility { get; }

        /// <summary>
        /// Controls the whole direction button group, separately from each entry in the map.
        /// </summary>
        Visibility ViewButtonVisibility { get; }

        Visibility ViewTypeButtonVisibility { get; }
    }
}
