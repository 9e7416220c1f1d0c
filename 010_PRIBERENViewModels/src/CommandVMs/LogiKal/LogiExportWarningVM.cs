using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    /// <summary>
    /// The warning of the LogiKal export that the chosen elements hide parts: OK goes on and sends
    /// the elements whole; the user may ask not to be warned again.
    /// </summary>
    public class LogiExportWarningVM : CommandVM
    {
        public LogiExportWarningVM(string message)
        {
            Message = message;
        }

        public string Message { get; }

        /// <summary>Bound to the box "Nicht mehr anzeigen".</summary>
        public bool DoNotShowAgain { get; set; }

        /// <summary>Set when the user went on with OK.</summary>
        public bool Confirmed { get; private set; }

        protected override bool OnApply()
        {
            Confirmed = true;
            return true;
        }
    }
}
