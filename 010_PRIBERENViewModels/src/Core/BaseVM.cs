using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// Base of all view models: raises PropertyChanged and carries the validation state that
    /// CanApply checks.
    /// </summary>
    public abstract class BaseVM : INotifyPropertyChanged
    {
        private bool _HasValidationErrors;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool HasValidationErrors
        {
            get => _HasValidationErrors;
            set
            {
                if (_HasValidationErrors != value)
                {
                    _HasValidationErrors = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A view model without validation errors is valid; subclasses add their own checks.
        /// </summary>
        public virtual bool IsValid()
        {
            return !HasValidationErrors;
        }
    }
}
