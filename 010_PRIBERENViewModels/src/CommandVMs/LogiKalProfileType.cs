using PRIBEREN.Model;
using PRIBEREN.Model.Helpers;
using System;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// LogiKal profile type.
    /// </summary>
    public enum LogiKalProfileType
    {
        /// <summary>
        /// The profile is LogiKal non profile.
        /// </summary>
        None,

        /// <summary>
        /// The profile is LogiKal Single Element.
        /// </summary>
        Single,

        /// <summary>
        /// The profile is LogiKal Facade Element.
        /// </summary>
        Facade,

        /// <summary>
        /// The profile is LogiKal Window Element.
        /// </summary>
        Window
    }
}
