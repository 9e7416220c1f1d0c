/*
 * Merges the edit options of several selected fasteners into one property panel, keeping only the
 * nominal dimensions, standard lengths, clamp ranges and variants that all of them share. Each
 * fastener's options are looked up through its family view model from RootVM. The constructor runs
 * RefreshData, which fills NominalDimensions first because MergeDimensionVM filters on it, and
 * then merges variants. The panel's selections are shared state. GetCurrentDefinition turns them
 * back into a FastenerDefinition, and IsItemNumberValid checks the item number against that
 * definition.
 */
using BRAVATEC.Wrappers;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    public class MultiPartPropVM : BaseVM, IPropertyVM
    {
        #region EditData

        /// <summary>
        /// Collects the family view model of each edited fastener, one per object in EditObjects;
        /// RefreshData appends to it without clearing.
        /// </summary>
        private List<FastenerVM> EditingFasteners { get; set; } = new List<FastenerVM>();

        #endregion EditData

        #region Properties
        private FastenerDefinition MergedDefinition { get; }
        private ICollection<IFastener> EditObjects { get; }
        private FasternerRootVM RootVM { get; }
        public FastenerDataTree FastenerInfo { get; }

        private NominalDimensionVM _SelectedNomDimension;
        public NominalDimensionVM SelectedNomDimension
        {
            get
            {
                return _SelectedNomDimension;
            }
            set
            {
                // != compares references, because NominalDimensionVM defines no operator
                // overloads, so a new instance with the same name still counts as a change.
                if (_SelectedNomDimension != value)
                {
                    _SelectedNomDimension = value;
                    // The length chosen under the old dimension is kept so that
                    // SetDimensionAndLength can carry it, or the closest standard length, over to
                    // the newly matched dimension.
                    var temp = CurrentDimensionVM?.SelectedStdLength;
                    CurrentDimensionVM = DimensionVMsList.SingleOrDefault(item => item.DimensionName == _SelectedNomDimension?.StandardDimension);
                    // _IsUpdatedInVM is true while SetDimensionAndLength runs; that method assigns
                    // SelectedNomDimension itself, and without the guard the setter and the method
                    // would call each other again.
                    if (CurrentDimensionVM != null && !_IsUpdatedInVM)
                    {
                        SetDimensionAndLength(CurrentDimensionVM, temp);
                    }
                    NotifyPropertyChanged(nameof(SelectedNomDimension));
                }
            }
        }
        bool _IsUpdatedInVM;
        /// <summary>
        /// Selects the nominal dimension named by dimensionsVM, then picks a length: stdLength
        /// itself if the current dimension lists it, otherwise, when stdLength is not null, the
        /// nearest listed length. The flag is cleared only at the end, so the assignment below
        /// starts no second round.
        /// </summary>
        internal void SetDimensionAndLength(IDimensionsVM dimensionsVM, Millimeter stdLength)
        {
            _IsUpdatedInVM = true;
            SelectedNomDimension = NominalDimensions.SingleOrDefault(item => item.StandardDimension == dimensionsVM.DimensionName);
            if (CurrentDimensionVM?.StandardLengths.Count > 0)
            {
                if (CurrentDimensionVM.StandardLengths.Contains(stdLength))
                {
                    CurrentDimensionVM.SelectedStdLength = stdLength;
                }
                else if (stdLength != null)
                {
                    if (CurrentDimensionVM?.StandardLengths.Count > 0)
                    {
                        var items = CurrentDimensionVM.StandardLengths.ToList();
                        // Millimeter.Different is taken out so it is never compared by distance
                        // and cannot be chosen as nearest.
                        items.Remove(Millimeter.Different);
                        // Keeps whichever item is closer, and on a tie the later item wins because
                        // the comparison is strict. Example: lengths 20, 25, 30 with stdLength 27
                        // give 25 (distance 2 against 3); lengths 20 and 30 with stdLength 25 give
                        // 30.
                        var nearest = items.Aggregate((x, y) => Math.Abs(x.Value - stdLength.Value) < Math.Abs(y.Value - stdLength.Value) ? x : y);
                        CurrentDimensionVM.SelectedStdLength = nearest;
                    }
                }
            }
            _IsUpdatedInVM = false;
        }
        /// <summary>
        /// RefreshData replaces this list as a whole; when the Undefined entry is present, it is
        /// last.
        /// </summary>
        public List<NominalDimensionVM> NominalDimensions { get; private set; } = new List<NominalDimensionVM>();
        public bool IsNomDimensionAvailable
        {
            get
            {
                return NominalDimensions.Count > 0;
            }
        }

        private VariantsVM _SelectedFastenerVariant;
        public VariantsVM SelectedFastenerVariant
        {
            get
            {
                return _SelectedFastenerVariant;
            }
            set
            {
                if (_SelectedFastenerVariant != value)
                {
                    _SelectedFastenerVariant = value;
                    NotifyPropertyChanged(nameof(SelectedFastenerVariant));
                }
            }
        }
        public List<VariantsVM> FastenerVariants { get; set; } = new List<VariantsVM>();
        /// <summary>
        /// Depends on a variant being selected, not on FastenerVariants having items, so it is
        /// false when the merged variant matched no shared entry.
        /// </summary>
        public bool IsVariantsAvailable
        {
            get
            {
                return SelectedFastenerVariant != null;
            }
        }

        private Material _SelectedMaterial;
        public Material SelectedMaterial
        {
            get
            {
                return _SelectedMaterial;
            }
            set
            {
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;
                    NotifyPropertyChanged(nameof(SelectedMaterial));
                }
            }
        }

        public PieceItemNumber _ItemNumber = PieceItemNumber.Empty;
        public PieceItemNumber ItemNumber
        {
            get { return _ItemNumber; }
            set
            {
                if (ItemNumber != value)
                {
                    _ItemNumber = value;
                    NotifyPropertyChanged(nameof(ItemNumber));
                    // IsItemNumberValid is derived from _ItemNumber, so its bindings must be
                    // refreshed as well.
                    NotifyPropertyChanged(nameof(IsItemNumberValid));
                };
            }
        }

        /// <summary>
        /// A number is accepted when it is empty, when the manager does not hold it, or when the
        /// manager already gives that same value to the definition built from the current
        /// selections; a number registered for any other definition is rejected.
        /// </summary>
        public bool IsItemNumberValid
        {
            get
            {
                if (_ItemNumber.HasValue == false)
                    return true;
                if (RootVM.MainVM.ItemNumbersManager.Has(_ItemNumber) == false)
                    return true;
                var thisDef = GetCurrentDefinition();
                if (RootVM.MainVM.ItemNumbersManager.GetItemNumberValue(thisDef) == _ItemNumber.Value)
                    return true;
                return false;
            }
        }

        public bool IsItemNumberAvailable { get { return false; } }

        public List<MultiPartDimensionVM> DimensionVMsList { get; set; } = new List<MultiPartDimensionVM>();
        private List<MultiPartDimensionVM> _DimensionVMsListTemp = new List<MultiPartDimensionVM>();

        private IDimensionsVM _CurrentDimensionVM;
        /// <summary>
        /// Set only inside this class, by the SelectedNomDimension setter and by MergeDimensionVM;
        /// it is null when no merged dimension entry matches.
        /// </summary>
        public IDimensionsVM CurrentDimensionVM
        {
            get
            {
                return _CurrentDimensionVM;
            }
            private set
            {
                if (_CurrentDimensionVM != value)
                {
                    _CurrentDimensionVM = value;
                    NotifyPropertyChanged(nameof(CurrentDimensionVM));
                }
            }
        }

        #endregion Properties
        /// <summary>
        /// RefreshData reads MergedDefinition, EditObjects and RootVM, so they are assigned first;
        /// the material is taken from the merged data as it is, with no intersection.
        /// </summary>
        public MultiPartPropVM(FastenerDefinition mergedData, ICollection<IFastener> editObjects, FasternerRootVM rootVM)
        {
            this.MergedDefinition = mergedData;
            this.EditObjects = editObjects;
            this.RootVM = rootVM;
            this.RefreshData();
            this.SelectedMaterial = mergedData.Material;
        }
        /// <summary>
        /// Nominal dimensions are merged only when the merged definition has one. MergeDimensionVM
        /// keeps only dimensions listed here, so this step must come first.
        /// </summary>
        private void RefreshData()
        {
            NominalDimensions.Clear();
            if (MergedDefinition.NomDimension != null)
            {
                List<string> nomDimList = new List<string>();
                foreach (var fastener in EditObjects)
                {
                    var family_VM = RootVM.FindFastenerVM(fastener.Definition.Family);
                    EditingFasteners.Add(family_VM);
                    var data = GetNominalDimensions(fastener, family_VM).ToList();
                    // The first fastener seeds the list, and every later one removes the names it
                    // does not offer, leaving the intersection. Example: A offers S1, S2, S3 and B
                    // offers S2, S3, S4, so S2 and S3 remain.
                    if (fastener == EditObjects.First())
                    {
                        nomDimList = data;
                        continue;
                    }
                    // Iterates over a copy, because names are removed from nomDimList inside the
                    // loop.
                    foreach (var name in nomDimList.ToList())
                    {
                        if (!data.Contains(name))
                        {
                            nomDimList.Remove(name);
                        }
                    }
                }
                var items = new List<NominalDimensionVM>();
                foreach (var name in nomDimList)
                {
                    items.Add(new NominalDimensionVM(name));
                }
                // The Undefined entry, which stands for mixed values, is appended last and only
                // when at least one shared dimension exists.
                if (items.Count > 0)
                {
                    items.Add(NominalDimensionVM.Undefined);
                }
                NominalDimensions = items;
                // The merged definition marks mixed sizes with the literal "Different". It is
                // translated to Core.Text.Different so that it can match the Undefined entry's
                // name.
                var mergedNomDim = MergedDefinition.NomDimension == "Different" ? Core.Text.Different : MergedDefinition.NomDimension.ToString();
                // SingleOrDefault leaves the selection null when nothing matches. DimensionVMsList
                // is still empty at this point, so the setter finds no dimension entry, and
                // MergeDimensionVM sets CurrentDimensionVM afterwards.
                SelectedNomDimension = NominalDimensions.SingleOrDefault(item => item.StandardDimension.ToString() == mergedNomDim);
            }
            MergeDimensionVM();
            MergeVariants();
        }

        private static ICollection<string> GetNominalDimensions(IFastener fastener, FastenerVM fastenerVM)
        {
            return GetValidNomDimensions(fastener.Definition, fastenerVM).Select(vm => vm.StandardDimension).ToList();
        }

        /// <summary>
        /// A nominal size qualifies when its length table contains the fastener's current length or
        /// has no entries at all. Each qualifying size is mapped to the family view model's entry
        /// of the same name.
        /// </summary>
        private static List<NominalDimensionVM> GetValidNomDimensions(FastenerDefinition fastener, FastenerVM fastenerVM)
        {
            List<NominalDimensionVM> nomDims = new List<NominalDimensionVM>();
            double length = fastener.Length.Value;
            foreach (DataContainerNominalSize nomSize in fastenerVM.FastenerInfo.NominalSizes)
            {
                if (nomSize._lengthEntries.Contains(length) || nomSize._lengthEntries.Count == 0)
                {
                    nomDims.Add(fastenerVM.NominalDimensions.FirstOrDefault((NominalDimensionVM item) => item.StandardDimension == nomSize._nominalSizeName));
                }
            }
            // Undefined is matched by name through NominalDimensionVM.Equals, so only real sizes
            // take part in the intersection.
            if (nomDims.Contains(NominalDimensionVM.Undefined))
            {
                nomDims.Remove(NominalDimensionVM.Undefined);
            }
            return nomDims;
        }

        /// <summary>
        /// Runs only when the merged definition has a length. It builds one MultiPartDimensionVM
        /// per shared nominal size, narrows each entry's standard lengths and clamp ranges against
        /// every further fastener, and then points CurrentDimensionVM at the merged nominal
        /// dimension.
        /// </summary>
        private void MergeDimensionVM()
        {
            DimensionVMsList.Clear();
            if (MergedDefinition.Length != Millimeter.Null)
            {
                List<MultiPartDimensionVM> dimensionVMsList = new List<MultiPartDimensionVM>();
                foreach (var fastener in EditObjects)
                {
                    var nomSizes = RootVM.FindFastenerVM(fastener.Definition.Family).FastenerInfo.NominalSizes.ToList();
                    // For the first fastener, only sizes already accepted into NominalDimensions
                    // are kept. With a single fastener, lengths and clamp ranges stay as
                    // constructed.
                    if (fastener == EditObjects.First())
                    {
                        foreach (DataContainerNominalSize nomSize in nomSizes)
                        {
                            if (NominalDimensions.Exists((NominalDimensionVM x) => x.StandardDimension == nomSize._nominalSizeName))
                            {
                                dimensionVMsList.Add(new MultiPartDimensionVM(nomSize, RootVM?.MainVM));
                            }
                        }
                        continue;
                    }
                    // Holds the sizes of this fastener that are still in dimensionVMsList; entries
                    // absent from it are then dropped.
                    List<MultiPartDimensionVM> dimensionVMsListNext = new List<MultiPartDimensionVM>();
                    foreach (DataContainerNominalSize nomSize in nomSizes)
                    {
                        if (dimensionVMsList.Exists((MultiPartDimensionVM x) => x.DimensionName == nomSize._nominalSizeName))
                        {
                            dimensionVMsListNext.Add(new MultiPartDimensionVM(nomSize, RootVM?.MainVM));
                        }
                    }
                    // Loops over a copy because entries are removed. Whether an entry counts as
                    // present depends on how MultiPartDimensionVM compares in Contains.
                    foreach (var dim in dimensionVMsList.ToList())
                    {
                        if (!dimensionVMsListNext.Contains(dim))
                        {
                            dimensionVMsList.Remove(dim);
                        }
                    }
                    foreach (var dim in dimensionVMsList)
                    {
                        // Each surviving entry keeps only the lengths that this fastener's entry
                        // of the same name also offers, so after the loop the lengths are common
                        // to all fasteners.
                        dim.StandardLengths = GetStandardLengths(dim, dimensionVMsListNext.Find((MultiPartDimensionVM x) => x.DimensionName == dim.DimensionName));
                        // Clamp ranges are narrowed only when a clamp size is set, and only for
                        // real lengths, never Millimeter.Different. A null result from
                        // GetClampInfos is still stored for that length.
                        if (MergedDefinition.ClampSize != Millimeter.Null)
                        {
                            foreach (var len in dim.StandardLengths)
                            {
                                if (len != Millimeter.Different)
                                {
                                    dim.ClampInfos[len] = GetClampInfos(dim, dimensionVMsListNext.Find((MultiPartDimensionVM x) => x.DimensionName == dim.DimensionName), len);
                                }
                            }
                        }
                    }
                }
                DimensionVMsList = dimensionVMsList;
                // When no entry has the merged nominal dimension name, CurrentDimensionVM stays
                // null and no length or clamp size is preselected.
                CurrentDimensionVM = DimensionVMsList.SingleOrDefault(item => item.DimensionName == MergedDefinition.NomDimension);

                if (CurrentDimensionVM != null)
                {
                    CurrentDimensionVM.SelectedStdLength = MergedDefinition.Length;
                    if (MergedDefinition.Length != Millimeter.Null && MergedDefinition.ClampSize != Millimeter.Null)
                    {
                        CurrentDimensionVM.ClampSize = MergedDefinition.ClampSize;
                    }
                }
            }
        }

        /// <summary>
        /// Intersect keeps dimension1's order, drops duplicates and matches lengths with
        /// Millimeter's own equality.
        /// </summary>
        private static List<Millimeter> GetStandardLengths(MultiPartDimensionVM dimension1, MultiPartDimensionVM dimension2)
        {
            var dimStdLen1 = dimension1.StandardLengths;
            var dimStdLen2 = dimension2.StandardLengths;
            return dimStdLen1.Intersect(dimStdLen2).ToList();
        }

        /// <summary>
        /// Each tuple holds a lower and an upper clamp bound, and the result is their overlap: the
        /// larger lower bound and the smaller upper bound. Example: (5, 20) and (10, 30) give (10,
        /// 20). (5, 10) and (10, 30) have width 0 and give null, as does a length missing from
        /// either dictionary.
        /// </summary>
        private static Tuple<Millimeter, Millimeter> GetClampInfos(MultiPartDimensionVM dimension1, MultiPartDimensionVM dimension2, Millimeter length)
        {
            Tuple<Millimeter, Millimeter> tupleClampInfos = null;
            dimension1.ClampInfos.TryGetValue(length, out Tuple<Millimeter, Millimeter> dim1ClampInfo);
            dimension2.ClampInfos.TryGetValue(length, out Tuple<Millimeter, Millimeter> dim2ClampInfo);
            if (dim1ClampInfo == null || dim2ClampInfo == null)
            {
                return tupleClampInfos;
            }
            var minClampInfo = (dim1ClampInfo.Item1 > dim2ClampInfo.Item1) ? dim1ClampInfo.Item1 : dim2ClampInfo.Item1;
            var maxClampInfo = (dim1ClampInfo.Item2 > dim2ClampInfo.Item2) ? dim2ClampInfo.Item2 : dim1ClampInfo.Item2;
            if (maxClampInfo.Value - minClampInfo.Value > 0)
            {
                tupleClampInfos = Tuple.Create(minClampInfo, maxClampInfo);
            }
            return tupleClampInfos;
        }

        /// <summary>
        /// Follows the same scheme as the nominal dimensions. Undefined is removed from each
        /// family's list, the first fastener seeds the result, later ones prune it, and Undefined
        /// is appended back when anything remains.
        /// </summary>
        private void MergeVariants()
        {
            FastenerVariants.Clear();
            if (MergedDefinition.Variant != null)
            {
                List<VariantsVM> fastenerVariants = new List<VariantsVM>();
                foreach (var fastener in EditObjects)
                {
                    var family_VM = RootVM.FindFastenerVM(fastener.Definition.Family);
                    // ToList makes a copy, so removing Undefined or pruning the result leaves the
                    // family view model's list unchanged.
                    var variantVMs = family_VM.FastenerVariants.ToList();
                    if (variantVMs.Contains(VariantsVM.Undefined))
                    {
                        variantVMs.Remove(VariantsVM.Undefined);
                    }
                    if (fastener == EditObjects.First())
                    {
                        fastenerVariants = variantVMs;
                        continue;
                    }
                    foreach (var name in fastenerVariants.ToList())
                    {
                        if (!variantVMs.Contains(name))
                        {
                            fastenerVariants.Remove(name);
                        }
                    }
                }
                FastenerVariants = fastenerVariants;
                if (FastenerVariants.Count > 0)
                {
                    FastenerVariants.Add(VariantsVM.Undefined);
                }
                var mergedVar = MergedDefinition.Variant == "Different" ? Core.Text.Different : MergedDefinition.Variant.ToString();
                SelectedFastenerVariant = FastenerVariants.SingleOrDefault(item => item.InternalName.ToString() == mergedVar);
            }
        }

        /// <summary>
        /// Missing selections fall back to an empty string or Millimeter.Null, so a definition is
        /// built even when the panel is only partly filled.
        /// </summary>
        public FastenerDefinition GetCurrentDefinition()
        {
            var nomDimension = SelectedNomDimension?.StandardDimension ?? "";
            var varient = SelectedFastenerVariant?.InternalName ?? "";
            var length = CurrentDimensionVM?.SelectedStdLength ?? Millimeter.Null;
            var clampSize = CurrentDimensionVM?.ClampSize ?? Millimeter.Null;
            return FastenerDefinition.Create(FastenerInfo?.DefinitionFamily, nomDimension, varient, length, clampSize, SelectedMaterial, _ItemNumber);
        }
    }
}
