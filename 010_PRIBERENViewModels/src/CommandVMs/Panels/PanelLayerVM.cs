/*
 * Holds the editable state of one panel layer: its type, its material and size choices, and the
 * chosen material, thickness and trim. Changing a chosen value runs the owner's delegates before
 * the property-change notice, so the owner can refresh its preview and graphics. The owner also
 * supplies the material colour lookup and the removal handler through settable delegates, and each
 * of these may be left unset.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public class PanelLayerVM : BaseVM
    {
        public PanelLayerVM(PanelLayerType layerType, ICollection<Tuple<Material, string>> materials, Material material, ICollection<Millimeter> defaultThicknesses, ICollection<Millimeter> defaultTrims, Millimeter thickness, Millimeter trim)
        {
            LayerType = layerType;
            Materials = materials;
            SelectedMaterial = material;
            DefaultThicknesses = defaultThicknesses;
            DefaultTrims = defaultTrims;
            // A null thickness or trim becomes 0 mm, so the selected values start non-null,
            // although the setters below still accept null later.
            SelectedThickness = thickness != null ? thickness : new Millimeter(0.0);
            SelectedTrim = trim != null ? trim : new Millimeter(0.0);
        }

        public string DisplayName { get; set; } = Text.DB["PLT_CreatePanel_034", "Schicht"];

        public PanelLayerType LayerType { get; }

        public ICollection<Tuple<Material, string>> Materials { get; }

        Material _SelectedMaterial = null;
        public Material SelectedMaterial
        {
            get { return _SelectedMaterial; }
            set
            {
                // Delegates and the notice run only when the new value compares unequal to the
                // current one, so assigning the same value does nothing.
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;

                    UpdatePreview?.Invoke();

                    NotifyPropertyChanged(nameof(SelectedMaterial));
                }
            }
        }

        public Color MaterialColor
        {
            // Black when no material is chosen or no colour lookup was supplied; otherwise the
            // owner's lookup decides the colour.
            get { return this.SelectedMaterial != null && this.GetMaterialColor != null ? this.GetMaterialColor(this.SelectedMaterial) : Colors.Black; }
        }

        public ICollection<Millimeter> DefaultThicknesses { get; }

        public ICollection<Millimeter> DefaultTrims { get; }

        Millimeter _SelectedThickness = null;
        public Millimeter SelectedThickness
        {
            get { return _SelectedThickness; }
            set
            {
                if (_SelectedThickness != value)
                {
                    _SelectedThickness = value;

                    // Only thickness changes trigger UpdateThickness, which trim changes do not;
                    // any delegate left unset is skipped.
                    UpdateThickness?.Invoke();
                    UpdatePreview?.Invoke();
                    UpdateGraphic?.Invoke();

                    NotifyPropertyChanged(nameof(SelectedThickness));
                }
            }
        }
        Millimeter _SelectedTrim = null;
        public Millimeter SelectedTrim
        {
            get { return _SelectedTrim; }
            set
            {
                if (_SelectedTrim != value)
                {
                    _SelectedTrim = value;

                    UpdatePreview?.Invoke();
                    UpdateGraphic?.Invoke();

                    NotifyPropertyChanged(nameof(SelectedTrim));
                }
            }
        }

        ICommand _CmdRemoveLayer = null;
        public ICommand CmdRemoveLayer
        {
            get
            {
                if (_CmdRemoveLayer == null)
                {
                    // The command passes this layer to the owner's RemoveLayer handler, which does
                    // the actual removal; with no handler set it does nothing.
                    _CmdRemoveLayer = new RelayCommand(
                         o => RemoveLayer?.Invoke(this));
                }

                return _CmdRemoveLayer;
            }
        }


        public Action UpdateThickness { get; set; }
        public Action UpdatePreview { get; set; }
        public Action UpdateGraphic { get; set; }
        public Action<PanelLayerVM> RemoveLayer { get; set; }

        public Func<Material, Color> GetMaterialColor { get; set; }

    }
}
