/*
 * Wraps one cut class's data with a chosen cut kind and a nullable notch flag for binding in the
 * cut bar. Changing SelectedCutKind or IsNotch raises PropertyChanged and then the
 * NotifyCutClasses callback. A non-null IsNotch is also pushed into the shared NotchesVM for this
 * cut class. The open-notch command selects this cut class in that NotchesVM and passes it to the
 * OpenNotch callback. Only CutClassData, SelectedCutKind and IsNotch are serialized and compared
 * for equivalence.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    [DataContract]
    public class CutClassWithNotch : INotifyPropertyChanged, IPersistentEquivalence
    {
        public Action<NotchesVM> OpenNotch { get; private set; }
        public Action NotifyCutClasses { get; private set; }
        public NotchesVM NotchesVM { get; private set; }
        [DataMember]
        public CutClassData CutClassData { get; private set; }



        public event PropertyChangedEventHandler PropertyChanged;
        private BarCutKind? _SelectedCutKind {  get; set; }
        [DataMember]
        public BarCutKind? SelectedCutKind
        {
            get
            {
                return _SelectedCutKind;
            }
            set
            {
                if (_SelectedCutKind != value)
                {
                    _SelectedCutKind = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCutKind)));
                    NotifyCutClasses?.Invoke();
                }
            }
        }
        private bool? _IsNotch;
        [DataMember]
        public bool? IsNotch
        {
            get
            {
                return _IsNotch;
            }
            set
            {
                if (_IsNotch != value)
                {
                    _IsNotch = value;

                    // A null value is stored and announced but leaves the NotchesVM status
                    // untouched, because SetNotchStatus takes a plain bool.
                    if (NotchesVM != null && value.HasValue)
                    {
                        NotchesVM.SetNotchStatus(CutClassData.CutClass, value.Value);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotch)));
                    NotifyCutClasses?.Invoke();
                }
            }
        }
        private bool _IsNotchEnabled = true;
        /// <summary>
        /// Not a data member and not part of IsEquivalentTo, and changing it raises only
        /// PropertyChanged, not NotifyCutClasses.
        /// </summary>
        public bool IsNotchEnabled
        {
            get
            {
                return _IsNotchEnabled;
            }
            set
            {
                if (_IsNotchEnabled != value)
                {
                    _IsNotchEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNotchEnabled)));
                }
            }
        }


        public CutClassWithNotch(CutClassData cutClass, BarCutKind? selectedCutKind, NotchesVM notchesVM, Action<NotchesVM> openNotch, Action notifyCutClasses, bool? isNotch)
        {
            CutClassData = cutClass ?? throw new ArgumentNullException("the parameter cutClass cannot be null.");
            // Runs before NotifyCutClasses is assigned, so setting the kind here never fires that
            // callback.
            SelectedCutKind = selectedCutKind;
            NotchesVM = notchesVM;
            OpenNotch = openNotch;
            NotifyCutClasses = notifyCutClasses;
            // Set last so the setter sees NotchesVM and NotifyCutClasses. For example, true
            // differs from the initial null, so SetNotchStatus(cut class, true) and
            // NotifyCutClasses both run, while null changes nothing.
            IsNotch = isNotch;
        }
        private ICommand _CmdOpenNotch;
        public ICommand CmdopenNotch
        {
            get
            {
                // Built on the first read and reused after that.
                if (_CmdOpenNotch == null)
                {
                    _CmdOpenNotch = new RelayCommand(o =>
                    {
                        if (NotchesVM == null)
                        {
                            return;
                        }
                        // Selected before the callback so the notch view opens on this cut class.
                        NotchesVM.SelectedCutClass = CutClassData;
                        OpenNotch?.Invoke(NotchesVM);
                    });
                }
                return _CmdOpenNotch;
            }
        }

        public bool IsEquivalentTo(object other)
        {
            if (!(other is CutClassWithNotch state))
            {
                return false;
            }
            // Nullable Equals treats two nulls as equal, so two unset kinds or two unset notch
            // flags count as equivalent.
            return CutClassData.Equals(state.CutClassData) && this.SelectedCutKind.Equals(state.SelectedCutKind)
                && this.IsNotch.Equals(state.IsNotch);
        }
    }



}
