/*
 * Edits the insets (trims) of the layers on selected panel sides. A subclass fills
 * SelectedPanelFaces through StartSelection and then calls UpdateSelection, which merges the parts
 * of every selected panel position by position into one list of PanelLayerVM, marking values that
 * differ as Millimeter.Different or Material.Multi. The preview and visibility properties are
 * recomputed from that list on every read and announced through UpdatePreview. Apply writes each
 * layer's chosen trim back onto the matching part of every selected side, then updates the element
 * once.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public class PanelFaceSelection
    {
        /// <summary>
        /// One selected side: the panel, and the edge whose insets are read and set.
        /// </summary>
        public IPanel Panel { get; set; }
        public PanelEdgeID FaceId { get; set; }
    }

    public class SetPanelInsetsVM : CommandVM
    {
        protected IReadOnlyCollection<PanelFaceSelection> SelectedPanelFaces { get; set; } = new List<PanelFaceSelection>();
        public IEnumerable<PanelLayerVM> PanelLayers { get; private set; } = new List<PanelLayerVM>();

        /// <summary>
        /// Trim choices from 0 to 10 mm in 1 mm steps, eleven entries; the imperial list below also
        /// has eleven, from 0 to 5/8 inch in 1/16 inch steps, converted to millimetres.
        /// </summary>
        protected ICollection<Millimeter> DefaultTrimsMetric { get; } = new List<Millimeter>() { new Millimeter(0), new Millimeter(1), new Millimeter(2), new Millimeter(3), new Millimeter(4), new Millimeter(5), new Millimeter(6), new Millimeter(7), new Millimeter(8), new Millimeter(9), new Millimeter(10) };
        protected ICollection<Millimeter> DefaultTrimsImperial { get; } = new List<Millimeter>() { Inch.ToMillimeter(0.0), Inch.ToMillimeter(0.0625), Inch.ToMillimeter(0.125), Inch.ToMillimeter(0.1875), Inch.ToMillimeter(0.25), Inch.ToMillimeter(0.3125), Inch.ToMillimeter(0.375), Inch.ToMillimeter(0.4375), Inch.ToMillimeter(0.5), Inch.ToMillimeter(0.5625), Inch.ToMillimeter(0.625) };

        public SetPanelInsetsVM(IElementRef element)
        {
            WorkElement = element;
        }

        protected IElementRef WorkElement { get; set; }

        /// <summary>
        /// Handed to every created layer as its trim choices; it is null unless a subclass sets it.
        /// </summary>
        protected ICollection<Millimeter> DefaultTrims { get; set; }

        /// <summary>
        /// Yields nothing unless every layer has a definite thickness and trim and no layer is
        /// Outer or Undefined; otherwise one tuple per layer, in order. A single mixed layer
        /// therefore empties the whole preview.
        /// </summary>
        public IEnumerable<(double thickness, double trim, PanelLayerType layerType, Color color)> PreviewLayers
        {
            get
            {
                if (PanelLayers == null)
                {
                    yield break;
                }

                if (!PanelLayers.Any())
                {
                    yield break;
                }

                if (PanelLayers.Any(item => item.SelectedThickness == null || item.SelectedThickness == Millimeter.Different))
                {
                    yield break;
                }

                if (PanelLayers.Any(item => item.SelectedTrim == null || item.SelectedTrim == Millimeter.Different))
                {
                    yield break;
                }

                if (PanelLayers.Any(item => item.LayerType == PanelLayerType.Outer || item.LayerType == PanelLayerType.Undefined))
                {
                    yield break;
                }

                foreach (PanelLayerVM layer in PanelLayers)
                {
                    yield return (layer.SelectedThickness.Value, layer.SelectedTrim.Value, layer.LayerType, layer.MaterialColor);
                }
            }
        }

        /// <summary>
        /// Example: three selected entries give the formatted text with 3; the count is of side
        /// entries, not of distinct panels.
        /// </summary>
        public string SelectionText
        {
            get
            {
                if (!SelectedPanelFaces.Any())
                {
                    return Text.DB["PLT_SetPanelInsets_003", "Füllungsseiten auswählen"];
                }
                else if (SelectedPanelFaces.Count == 1)
                {
                    return Text.DB["PLT_SetPanelInsets_004", "1 Füllungsseite"];
                }
                else
                {
                    return string.Format(Text.DB["PLT_SetPanelInsets_005", "{0} Füllungsseiten"], SelectedPanelFaces.Count);
                }
            }
        }

        public Visibility LayersVisibility
        {
            get
            {
                if (PanelLayers != null && PanelLayers.Any())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs the same checks as PreviewLayers except the layer-type check, so with an Outer or
        /// Undefined layer the preview can be visible yet empty. PanelLayers needs no null check
        /// here, since every assignment gives it a list.
        /// </summary>
        public Visibility PreviewVisibility
        {
            get
            {
                if (!SelectedPanelFaces.Any())
                {
                    return Visibility.Collapsed;
                }

                if (!PanelLayers.Any())
                {
                    return Visibility.Collapsed;
                }

                if (PanelLayers.Any(item => item.SelectedThickness == null || item.SelectedThickness == Millimeter.Different))
                {
                    return Visibility.Collapsed;
                }

                if (PanelLayers.Any(item => item.SelectedTrim == null || item.SelectedTrim == Millimeter.Different))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        ICommand _CmdSelectPanelFaces = null;
        public ICommand CmdSelectPanelFaces
        {
            get
            {
                if (_CmdSelectPanelFaces == null)
                {
                    _CmdSelectPanelFaces = new RelayCommand(
                         o => StartSelection());
                }

                return _CmdSelectPanelFaces;
            }
        }

        /// <summary>
        /// Picks the panel sides into SelectedPanelFaces; subclasses supply the picking.
        /// </summary>
        protected virtual void StartSelection()
        {
        }

        ICommand _CmdRemovePanelFacess = null;
        public ICommand CmdRemovePanelFaces
        {
            get
            {
                if (_CmdRemovePanelFacess == null)
                {
                    _CmdRemovePanelFacess = new RelayCommand(
                         o => ClearSelection());
                }

                return _CmdRemovePanelFacess;
            }
        }

        /// <summary>
        /// Must run after SelectedPanelFaces changes: it rebuilds the layers from scratch, dropping
        /// any edits made in the old layer view models, then raises the notices and refreshes the
        /// preview.
        /// </summary>
        protected virtual void UpdateSelection()
        {
            IEnumerable<(IPanelPartDefinition, Millimeter)> mergedSelection = MergeSelection(SelectedPanelFaces);

            PanelLayers = CreateLayers(mergedSelection);

            NotifyPropertyChanged(nameof(SelectionText));
            NotifyPropertyChanged(nameof(PanelLayers));
            NotifyPropertyChanged(nameof(LayersVisibility));
            UpdatePreview();
        }

        /// <summary>
        /// Empties only the layer list; SelectedPanelFaces is left unchanged, so SelectionText
        /// still counts its entries.
        /// </summary>
        protected virtual void ClearSelection()
        {
            PanelLayers = new List<PanelLayerVM>();

            NotifyPropertyChanged(nameof(SelectionText));
            NotifyPropertyChanged(nameof(PanelLayers));
            NotifyPropertyChanged(nameof(LayersVisibility));
            UpdatePreview();
        }

        /// <summary>
        /// Merges by position, so the nth part of each panel folds into entry n. Example: two sides
        /// whose first part matches except for the inset, 4 on one and 6 on the other, give an
        /// entry that keeps the definition but has a Different inset. A panel with more parts
        /// appends its extra parts unmerged. Returns null when nothing is selected, and
        /// CreateLayers turns that into an empty list.
        /// </summary>
        IEnumerable<(IPanelPartDefinition, Millimeter)> MergeSelection(IEnumerable<PanelFaceSelection> selection)
        {
            if (selection == null || !selection.Any())
            {
                return null;
            }

            List<(IPanelPartDefinition, Millimeter)> resultList = new List<(IPanelPartDefinition, Millimeter)>();

            foreach (PanelFaceSelection item in selection)
            {
                IEnumerable<IPanelPart> parts = item.Panel.GetInstances().Cast<IPanelPart>();

                int i = 0;
                foreach (IPanelPart part in parts)
                {
                    IPanelPartDefinition definition = part.Definition;
                    Millimeter inset = part.GetInset(item.FaceId);

                    if (i >= resultList.Count)
                    {
                        resultList.Add((definition, inset));
                    } else
                    {
                        // definitions are not equal, try to merge both
                        if (resultList[i].Item1 != definition)
                        {
                            IPanelPartDefinition mergedDefinition = MergePanelPartDefinition(resultList[i].Item1, definition);

                            resultList[i] = (mergedDefinition, resultList[i].Item2);
                        }
                        
                        if (resultList[i].Item2 != inset)
                        {
                            resultList[i] = (resultList[i].Item1, Millimeter.Different);
                        }
                    }

                    i++;
                }
            }

            return resultList;
        }

        /// <summary>
        /// Keeps each field where both agree and otherwise uses its mixed marker; example:
        /// thicknesses of 6 and 8 mm with the same material give a Different thickness and that
        /// material.
        /// </summary>
        IPanelPartDefinition MergePanelPartDefinition(IPanelPartDefinition first, IPanelPartDefinition second)
        {
            Millimeter thickness = first.Thickness == second.Thickness ? first.Thickness : Millimeter.Different;
            Material material = first.Material == second.Material ? first.Material : Material.Multi;
            Millimeter trim = first.Trim == second.Trim ? first.Trim : Millimeter.Different;

            PanelLayerType type = first.LayerType == second.LayerType ? first.LayerType : PanelLayerType.Undefined;

            return new PanelPartDefinition(thickness, material, trim, type);
        }

        private IEnumerable<PanelLayerVM> CreateLayers(IEnumerable<(IPanelPartDefinition, Millimeter)> items)
        {
            List<PanelLayerVM> result = new List<PanelLayerVM>();

            if (items == null || !items.Any())
            {
                return result;
            }

            // Display names are numbered from 1 in merge order, after the localized layer word.
            int layerCount = 1;

            foreach ((IPanelPartDefinition definition, Millimeter inset) in items)
            {
                // A mixed material becomes null, so no material shows as chosen; thickness and
                // trim are passed as merged and may be Different. Only the colour lookup and
                // UpdatePreview are wired, so trim edits refresh the preview, while the remove and
                // graphic delegates stay unset.
                PanelLayerVM layer = new PanelLayerVM(definition.LayerType, null, definition.Material != Material.Multi ? definition.Material : null, null, DefaultTrims, definition.Thickness, inset)
                {
                    GetMaterialColor = GetMaterialColor,
                    UpdatePreview = UpdatePreview,
                    DisplayName = string.Format("{0} {1}", Text.DB["PLT_CreatePanel_034", "Schicht"], layerCount)
                };

                layerCount++;

                result.Add(layer);
            }

            return result;
        }

        /// <summary>
        /// Subclasses override this to colour materials; the layers call it through
        /// GetMaterialColor, so the preview colours come from here.
        /// </summary>
        protected virtual Color GetMaterialColor(Material material)
        {
            return Colors.Black;
        }

        void UpdatePreview()
        {
            NotifyPropertyChanged(nameof(PreviewLayers));
            NotifyPropertyChanged(nameof(PreviewVisibility));
        }

        protected override bool CanApply(out string errorMessage)
        {
            if (!SelectedPanelFaces.Any())
            {
                errorMessage = Text.DB["PLT_SetPanelInsets_006", "Keine Füllungsseite ausgewählt."];
                return false;
            }

            return base.CanApply(out errorMessage);
        }

        /// <summary>
        /// Each selected panel must have as many parts as there are layers. On the first mismatch
        /// it returns false at once, so sides already handled stay changed and the element update
        /// is skipped.
        /// </summary>
        protected override bool OnApply()
        {
            foreach (PanelFaceSelection panelFace in SelectedPanelFaces)
            {
                IEnumerable<IPanelPart> parts = panelFace.Panel.GetInstances().Cast<IPanelPart>();

                if (parts.Count() != PanelLayers.Count())
                {
                    return false;
                }

                // apply inset for each part
                foreach ((IPanelPart part, PanelEdgeID id, Millimeter inset) in parts.Zip(PanelLayers, (part, layer) => (part, panelFace.FaceId, layer.SelectedTrim)))
                {
                    // A trim that is unset or mixed is skipped, so that part keeps its current
                    // inset on this side.
                    if (inset == null || inset == Millimeter.Different)
                    {
                        continue;
                    }

                    part.SetInset(id, inset);
                }

            }

            // Runs once, after every side has been written.
            WorkElement.Source.Update();

            return true;
        }
    }
}
