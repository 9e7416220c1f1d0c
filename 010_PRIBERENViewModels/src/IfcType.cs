/*
 * Represents one selectable entry in the IFC import type list, holding a label, an object type and
 * a checked flag, and it refers back to the owning IfcImportVM. Each change to IsChecked asks the
 * owner to refresh its select-all status before notifying the view. TextClickCmd lets a click on
 * the label toggle the entry.
 */
using PRIBEREN.GeometryModel.Reader;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Properties;
using System;
using System.Windows.Input;

namespace PRIBEREN.ViewModels
{
    /// <summary>
    /// Representation of an IFC file type (e.g. IfcBeam, IfcSlab)
    /// </summary>
    public class IfcType : BaseVM
    {
        private bool _IsChecked;
        private ICommand _TextClickCmd;

        public IfcType(bool isChecked, string ifcTypeLabel, IfcObjectType ifcObjType, IfcImportVM mainVM)
        {
            _IsChecked = isChecked;
            IfcTypeLabel = ifcTypeLabel;
            IfcObjType = ifcObjType;
            MainVM = mainVM;
        }

        private IfcImportVM MainVM { get; }

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    // The owner is refreshed before this entry's own notification is raised.
                    MainVM.RefreshSelectAllStatus();
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }
        public string IfcTypeLabel { get; }
        public IfcObjectType IfcObjType { get; }

        public ICommand TextClickCmd
        {
            get
            {
                if (_TextClickCmd == null)
                {
                    Action<object> action = (o) =>
                    {
                        // Looks the entry up by label in the owner's list rather than toggling
                        // this instance. With duplicate labels, the first match is toggled.
                        IfcType subVm = MainVM.IfcTypeList.Find(i => i.IfcTypeLabel == this.IfcTypeLabel);
                        subVm.IsChecked = !subVm.IsChecked;

                        // When the value changes, the IsChecked setter has already refreshed the
                        // status, so each click refreshes it twice.
                        MainVM.RefreshSelectAllStatus();
                    };

                    _TextClickCmd = new RelayCommand(action);
                }
                return _TextClickCmd;
            }
        }
    }
}
