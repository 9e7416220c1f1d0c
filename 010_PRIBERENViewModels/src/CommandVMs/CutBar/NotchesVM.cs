using System.Collections.Generic;
using System.Linq;

using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Bar;
using PRIBEREN.ViewModels.Core;


/// <summary>
/// The ViewModel for the "Notches" section of the left side of the "Edit Cut-Bar" command.
/// </summary>
namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    /// <summary>
    /// Holds one notch view model per cut class of the latch bar, for the end of the latch bar that
    /// meets the notch bar.
    /// </summary>
    public class NotchesVM : CommandVM
    {
        private ICollection<CutClassNotchesVM> _NotchVMs;
        private CutClassNotchesVM _ActiveCutClassNotches;
        private CutClassData _SelectedCutClass;

        internal NotchesVM(IBar notchBar, IBar latchBar)
        {
            _NotchVMs = new List<CutClassNotchesVM>();
            // The connection type decides which end of each part chain gets the notch.
            var connectionType = latchBar.Route.GetConnectionVertexType(notchBar.Route);

            // Begin-begin and unconnected bars get no notch, which leaves the list empty, so Empty
            // is true.
            if (connectionType == AxisPointType.Middle || connectionType == AxisPointType.None)
            {
                return; // no notch has to be created
            }

            // Saved values, if any, fill in each cut class. If there are none, notch becomes null
            // for every cut class.
            BarLNWorkParameters oldParameters = notchBar.Parent.GetLNWorkParams(latchBar, notchBar);

            foreach (var chain in latchBar.PartChains)
            {
                // Keeps only the first chain of each cut class.
                if (!_NotchVMs.Any(vm => vm.CutClass.Equals(chain.CutClass)))
                {
                    // Begin-on connections affect the first segment, and every other connection
                    // type the last.
                    var partToAffect = (connectionType == AxisPointType.Start) ? chain.Segments.First() : chain.Segments.Last();

                    // Segments without notch contours get no view model for their cut class.
                    if (partToAffect.Definition.NotchContours != null)
                    {
                        CutClassLNWorkParameters notch = oldParameters?[chain.CutClass];
                        var cutClassNotchVM = new CutClassNotchesVM(
                            latchBar,
                            connectionType,
                            chain.CutClass,
                            notch);
                        _NotchVMs.Add(cutClassNotchVM);
                    }
                }
            }
        }
        internal bool Empty => _NotchVMs.Count == 0;

        /// <summary>
        /// Holds only the active notches, because GetParamters skips inactive ones.
        /// </summary>
        public BarLNWorkParameters Parameters => new BarLNWorkParameters(GetParamters());

        public CutClassNotchesVM ActiveCutClassNotches
        {
            get
            {
                return _ActiveCutClassNotches;
            }
            set
            {
                if (!ReferenceEquals(_ActiveCutClassNotches, value))
                {
                    _ActiveCutClassNotches = value;
                    NotifyPropertyChanged(nameof(ActiveCutClassNotches));
                }
            }
        }

        public CutClassData SelectedCutClass
        {
            get => _SelectedCutClass;
            set
            {
                // A null value clears the selection but keeps the previous ActiveCutClassNotches.
                if (_SelectedCutClass != value)
                {
                    _SelectedCutClass = value;
                    if(value != null)
                    {
                        ActiveCutClassNotches = _NotchVMs.Where(notch => notch.CutClass.CutClass.Equals(value.CutClass)).FirstOrDefault();
                    }
                }

                // Runs even when the selection did not change, so setting the same value again
                // refreshes the preview.
                ActiveCutClassNotches?.UpdatePreviewItems();
            }
        }

        internal void SetNotchStatus(CutClass cutClass, bool isActive)
        {
            if (cutClass == null)
            {
                throw new System.ArgumentNullException("The paramater cutClass cannot be null");
            }

            // The status is changed only when exactly one entry matches. Otherwise nothing
            // happens.
            var notch = _NotchVMs.Where(item => item.CutClass.CutClass == cutClass);
            if (notch != null && notch.Count() == 1)
            {
                notch.First().IsActive = isActive;
            }
        }

        internal bool? HasNotch(CutClass cutClass)
        {
            if(cutClass == null)
            {
                throw new System.ArgumentNullException("the parameter cutClass cannot be null.");
            }

            var cutClassNotches = _NotchVMs.Where(item => item.CutClass.CutClass == cutClass);
            // Returns false when there is no match or more than one. It never returns null.
            return cutClassNotches != null && cutClassNotches.Count() == 1
                ? cutClassNotches.First().IsActive
                : false;
        }

        /// <summary>
        /// Collects the parameters currently set in all cut class specific VMs
        /// </summary>
        /// <returns>A Dictionary containing current Parameters(i.e. the offset of the notch per part in mm) and whether it is active or not.</returns>
        internal Dictionary<CutClassData, CutClassLNWorkParameters> GetParamters()
        {
            var parameters = new Dictionary<CutClassData, CutClassLNWorkParameters>();
            foreach(var notch in _NotchVMs)
            {
                if (notch.IsActive)
                {
                    // Inactive notches are left out, so a missing key means no notch.
                    parameters.Add(notch.CutClass, notch.GenerateParameters(notch.IsActive));
                }
            }

            return parameters;
        }

        /// <summary>
        /// This methods is called by the base class when the new VM is applied. The base class reaction is to close the command,
        /// which is what we do not want in case the user wants to save a new notch. Therefore we override the method to return true
        /// each time.
        /// </summary>
        /// <returns></returns>
        protected override bool OnApply()
        {
            return true;
        }
    }
}
