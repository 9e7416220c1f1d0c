/*
 * Gives the views' icons as typed properties, each looked up by name in one resource set through a
 * ResourceManager that is created on first use.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace PRIBEREN.Views.Properties
{
    /// <summary>
    /// The images of the views, read from Resources.resx. The resource set is named
    /// "Views.Properties.Resources", the name BravatecDisplayImage reads images from.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
            => _ResourceManager ??= new ResourceManager("Views.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Left null, lookups use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each get reads the resource again; a missing name gives null, and an object that is not
        /// an Icon makes the cast throw.
        /// </summary>
        internal static Icon NORSADEX_Logo => (Icon)ResourceManager.GetObject("NORSADEX_Logo", Culture);

        internal static Icon StatusWarning => (Icon)ResourceManager.GetObject("StatusWarning", Culture);

        internal static Icon StatusHelp => (Icon)ResourceManager.GetObject("StatusHelp", Culture);

        internal static Icon StatusInformation => (Icon)ResourceManager.GetObject("StatusInformation", Culture);

        internal static Icon StatusCriticalError => (Icon)ResourceManager.GetObject("StatusCriticalError", Culture);

        internal static Icon StatusAlert => (Icon)ResourceManager.GetObject("StatusAlert", Culture);
    }
}
