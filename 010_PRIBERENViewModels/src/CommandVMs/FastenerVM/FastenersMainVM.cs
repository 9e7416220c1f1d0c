/*
 * Lets the user pick a fastener definition from a tree and either add it at every selected
 * position of an element, or, when existing fasteners are passed in, replace their definitions.
 * The constructor builds the tree view models from the definitions tree that GetDefinitionsTree
 * supplies. Choosing a node goes through the CurrentFastenerVM setter, which carries the old
 * dimensions over, refreshes the preview and publishes the node as PropVM. OnApply reads the
 * definition from PropVM, checks item numbers, and wraps all element changes between
 * _Element.BeginUpdate and EndElementUpdate. The static _PreviousSelection is shared by all
 * instances: OnComplete saves it and Restoreselection reads it. Search, filter and label commands
 * delegate to RootFastener, and the empty virtual hooks are meant to be overridden.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRIBEREN.GeometryModel;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces;
using PRIBEREN.ViewModels.Tasks;
using DalreLor;
using PRIBEREN.ViewModels.CommandVMs.Interaction;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    public class FastenersMainVM : CommandVM, IDisposable
    {

        #region Constructors


        string _AppName;
        /// <summary>
        /// Search work runs through this processor's ExecuteOneTask together with a cancellation
        /// source. It is created in the constructor and disposed in Dispose(bool).
        /// </summary>
        readonly OneTaskProcessor _procesor;
        /// <summary>
        /// Root of the fastener tree view models. The search, filter, label mode and selection
        /// lookups all go through it, so those members need it to be non-null.
        /// </summary>
        readonly FasternerRootVM _RootFastener;
        bool _Disposed;
        /// <summary>
        /// A quarter turn (π/2) about the X axis. CreatePreviewMatrix multiplies every selected
        /// position by it before a fastener is added.
        /// </summary>
        readonly static NetMath.Matrix3D _Rotation = NetMath.Matrix3D.CreateXRotation(Math.PI / 2);
        /// <summary>
        /// Used only by CmdMeasureDistance to ask the user for a distance.
        /// </summary>
        IGeometryEditor _Editor;

        readonly IElementRef _Element;
        readonly IERPSystem _ErplusSystem;
        /// <summary>
        /// Fixed at construction: true exactly when a non-null selection was passed. It decides
        /// whether OnApply replaces existing fasteners or adds new ones.
        /// </summary>
        readonly bool _EditMode;
        /// <summary>
        /// The fasteners being edited. After each replace, the contents are swapped in place, so
        /// the same collection instance keeps describing the current objects.
        /// </summary>
        protected readonly ICollection<IFastener> _EditObjects;
        /// <summary>
        /// Positions where new fasteners are inserted. Nothing here assigns it; CanApply requires
        /// it to be non-empty outside edit mode.
        /// </summary>
        protected IReadOnlyCollection<Matrix3D> _SelectedPositions;
        /// <summary>
        /// Merged definition of all edit objects, set by SetSelectedProperties.
        /// HasDefinitionChanged compares the UI state against it, so it must be set before that
        /// check runs in edit mode.
        /// </summary>
        private FastenerDefinition MergedData { get; set; }
        /// <summary>
        /// Static, so the last chosen definition outlives this instance and is offered again by
        /// Restoreselection in the next one.
        /// </summary>
        private static FastenerDefinition _PreviousSelection;
        readonly IItemNumbersManager _ItemNumbersManager;
        ICollection<PRIBEREN.ViewModels.Core.GeometryPreviewItem3D> _CurrentPreviewItems;

        /// <summary>
        /// application must not be null, because ItemNumbersManager and CurrentMaterialLib are read
        /// from it without a null check. A null selection means insert mode and a null ERPSystem
        /// hides the ERP button.
        /// </summary>
        public FastenersMainVM(IApplication application, IElementRef element, ICollection<IFastener> selection, IGeometryEditor editor, IERPSystem ERPSystem)
        {
            _Element = element;
            _ItemNumbersManager = application.ItemNumbersManager;

            // GetDefinitionsTree is a virtual call made during construction. An override runs
            // before the subclass constructor body, so it must not rely on fields that body sets.
            FastenerDataTree definitionsTree = GetDefinitionsTree(application);
          
            _AppName = application?.Settings?.AppFullname;

            MaterialLibrary = application.CurrentMaterialLib;

            // A copy of the library's fastener materials. Unknown, Multi and Generic are appended
            // after them, so without a library the list holds only those three.
            FastenerMaterials = this.MaterialLibrary?.FastenerMaterials.ToList() ?? new List<Material>();
            FastenerMaterials.Add(Material.Unknown);
            FastenerMaterials.Add(Material.Multi);
            FastenerMaterials.Add(Material.Generic);

            _Editor = editor;
         
            List<FastenerDataTree> nodes = definitionsTree?.Nodes;
            _procesor = new OneTaskProcessor();
            // With no tree (the base GetDefinitionsTree returns null), _RootFastener stays null
            // until a subclass supplies one.
            if (nodes != null)
            {
                FastenerDataTree root = nodes.First();
                // Builds the tree structure of the fasteners
                foreach (var item in nodes)
                {
                    // Each top-level node gets its own FasternerRootVM, and the field is assigned
                    // on every pass, so after the loop it holds the one built from the last node.
                    // UpdatePreviewAndGraphic is passed as the callback, so changes inside the
                    // tree reach the preview.
                    _RootFastener = new FasternerRootVM(item, UpdatePreviewAndGraphic, this);
                    // Nothing has set _CurrentLabelMode yet, so this applies the enum's default
                    // value.
                    _RootFastener.ApplyLabelMode(CurrentLabelMode);
                }
            }

            _EditMode = selection != null;
            _EditObjects = selection;
            _ErplusSystem = ERPSystem;
            // ERPVisibility depends on _ErplusSystem, which was assigned just above, so the
            // notification comes after that assignment.
            NotifyPropertyChanged(nameof(ERPVisibility));

            _Disposed = false;
        }
        #endregion

        #region ItemNumbers and Editing
        internal IItemNumbersManager ItemNumbersManager { get { return _ItemNumbersManager; } }

        /// <summary>
        /// Initializes the snapping/hilight for faces and holes
        /// </summary>
        /// <returns>True if succebbfule or False to abort initialization</returns>
        protected virtual bool StartSelection(PositionSelectionMode selectionMode)
        {
            return true;
        }

        /// <summary>
        /// Hook for subclasses that ends snapping and returns the mode that was active. The base
        /// always returns Face.
        /// </summary>
        protected virtual AxisSelectionMode StopSelection()
        {
            return AxisSelectionMode.Face;
        }

        /// <summary>
        /// Restores the previous selection or selects the first available part
        /// </summary>
        protected void Restoreselection()
        {
            // A saved definition is reused only while it is still Valid. Otherwise the first norm
            // part of the tree is chosen with preset dimensions.
            if (_PreviousSelection != null && _PreviousSelection.Valid)
            {
                // Looks up the node for the saved family, marks it selected and makes it current;
                // the setter first carries over the old dimensions.
                // UpdateCurrentFastenerProperties then overwrites them with the saved values.
                FastenerVM fastenerVM = RootFastener.FindFastenerVM(_PreviousSelection.Family);
                fastenerVM?.SetSelection(true);
                CurrentFastenerVM = fastenerVM;
                UpdateCurrentFastenerProperties(_PreviousSelection);
            }
            else
            {
                // Preview updates stay suppressed while several properties change, so the preview
                // is rebuilt only once, at the end.
                IsPreviewUpdateRequested = false;
                // Select first element of list.
                FastenerVM fastenerVM = RootFastener.FastenerPieces.First();
                // Walks down first children until a norm part is reached. This needs at least one
                // top-level piece, and a child under every node that is not a norm part; otherwise
                // First throws.
                while (!fastenerVM.IsNormPart)
                {
                    fastenerVM.IsExpanded = true;
                    fastenerVM = fastenerVM.Children.First();
                }
                CurrentFastenerVM = fastenerVM;
                if (CurrentFastenerVM != null)
                {
                    // Picks the second to last nominal dimension, or the only one. Example: 5
                    // entries give index 4, so entry 3 is selected.
                    int indexOfLastElement = fastenerVM.NominalDimensions.IndexOf(fastenerVM.NominalDimensions.Last());
                    CurrentFastenerVM.SelectedNomDimension = fastenerVM.NominalDimensions[Math.Max(indexOfLastElement - 1, 0)];

                    IDimensionsVM dimensionsVM = CurrentFastenerVM.CurrentDimensionVM;
                    if (dimensionsVM != null)
                    {
                        // The same second-to-last rule for standard lengths. Example: lengths [10,
                        // 12, 16] give index 2, so 12 is selected.
                        int index = dimensionsVM.StandardLengths.IndexOf(dimensionsVM.StandardLengths.Last());
                        dimensionsVM.SelectedStdLength = dimensionsVM?.StandardLengths[Math.Max(index - 1, 0)];
                    }
                }
                IsPreviewUpdateRequested = true;
                UpdatePreview();
            }
        }

        /// <summary>
        /// Update the following properties of current item :
        /// StandardDimension, StandardLength, Variant
        /// </summary>
        /// <param name="previousSelection"></param>
        private void UpdateCurrentFastenerProperties(FastenerDefinition previousSelection)
        {
            // Suppresses the preview for the same reason as in Restoreselection; the single
            // UpdatePreview at the end applies all the changes together.
            IsPreviewUpdateRequested = false;
            if (CurrentFastenerVM != null)
            {
                if (previousSelection.NomDimension != null && CurrentFastenerVM.NominalDimensions.Count > 0)
                {
                    // SingleOrDefault yields null when the saved nominal dimension is no longer
                    // offered, and throws if two entries match it. The dimensions VM read next is
                    // the one for this choice.
                    CurrentFastenerVM.SelectedNomDimension = CurrentFastenerVM.NominalDimensions.SingleOrDefault(item => item.StandardDimension == previousSelection?.NomDimension);
                    IDimensionsVM dimensionsVM = CurrentFastenerVM.CurrentDimensionVM;
                    if (dimensionsVM != null)
                    {
                        // Length and clamp size are restored only inside the nominal dimension
                        // branch, because the dimensions VM depends on the chosen nominal
                        // dimension.
                        if (previousSelection.Length != null && dimensionsVM.StandardLengths.Count > 0)
                        {
                            dimensionsVM.SelectedStdLength = dimensionsVM.StandardLengths.SingleOrDefault(item => item == previousSelection.Length);
                        }
                        if (previousSelection.ClampSize != null)
                        {
                            dimensionsVM.ClampSize = previousSelection.ClampSize;
                        }
                    }
                }
                if (previousSelection.Variant != null && CurrentFastenerVM.FastenerVariants.Count > 0)
                {
                    // Variants are matched by InternalName. No match gives null, and more than one
                    // match throws.
                    CurrentFastenerVM.SelectedFastenerVariant = CurrentFastenerVM.FastenerVariants.SingleOrDefault(item => item.InternalName == previousSelection.Variant);
                }
                if (previousSelection.Material != null)
                {
                    CurrentFastenerVM.SelectedMaterial = previousSelection.Material;
                }
                if (previousSelection.ItemNumber != null)
                {
                    CurrentFastenerVM.ItemNumber = previousSelection.ItemNumber;
                }
            }
            IsPreviewUpdateRequested = true;
            UpdatePreview();
        }

        protected IElementRef Element { get { return _Element; } }

        /// <summary>
        /// Caled when a selection changes updat the UI
        /// </summary>
        protected virtual void UpdateSelection()
        {
            RefreshWindow();
        }

        /// <summary>
        /// A null definition clears the number to PieceItemNumber.Empty. Otherwise the number is
        /// looked up in the item numbers manager for that definition. The visibility refresh runs
        /// in both cases.
        /// </summary>
        protected void UpdateItemNumber(FastenerDefinition definition)
        {
            if (CurrentFastenerVM != null)
            {
                if (definition == null)
                {
                    CurrentFastenerVM.ItemNumber = PieceItemNumber.Empty;
                }
                else
                {
                    CurrentFastenerVM.ItemNumber = new PieceItemNumber(_ItemNumbersManager.GetItemNumberValue(definition));
                }
                CurrentFastenerVM.UpdateItemNumberVisibility();
            }
        }

        /// <summary>
        /// In edit mode only a change against MergedData is required. In insert mode, PropVM must
        /// be a FastenerVM that is a norm part, and at least one position must be selected.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            if (_EditMode)
            {
                if (!HasDefinitionChanged())
                {
                    errorMessage = Text.DB["PLT_SplitBar_005", "Keine Änderungen"];
                    return false;
                }
                return true;
            }
            // PropVM can also be a MultiPartPropVM, which fails this cast and is refused here
            // outside edit mode.
            FastenerVM fastenerVM = PropVM as FastenerVM;
            if (fastenerVM == null || !fastenerVM.IsNormPart)
            {
                errorMessage = Text.DB["PLT_FastenersMain_001", "Kein Teil selektiert"];
                return false;
            }
            if (!_EditMode)
            {
                if (_SelectedPositions == null || _SelectedPositions.Count == 0)
                {
                    errorMessage = Text.DB["PLT_FastenersMain_002", "Keine Position selektiert"];
                    return false;
                }
            }
            return true;
        }

        protected override void OnComplete()
        {
            // The definition is captured before the tree is released, so the next instance's
            // Restoreselection can offer it.
            _PreviousSelection = CurrentFastenerVM?.GetCurrentDefinition();
            _RootFastener?.Release();
            base.OnComplete();
        }


        /// <summary>
        /// Passed to CanChangeItemNumber as the confirm callback for reusing an existing number.
        /// Only an OK answer allows it.
        /// </summary>
        bool ConfirmItemNumberOverwrite(ItemNumber itemNumber)
        {
            return MessageBoxResult.OK == MessageBox(string.Format(Text.DB["PLT_FastenersMain_009", "Artikelnummer \"{0}\" ist bereits in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer neu zugewiesen werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Confirm callback for removing an existing number; only OK allows it. Both callbacks run
        /// only when CanChangeItemNumber invokes them.
        /// </summary>
        bool ConfirmItemNumberDelete(ItemNumber itemNumber)
        {
            return MessageBoxResult.OK == MessageBox(string.Format(Text.DB["PLT_FastenersMain_010", "Für diese Definition ist eine Artikelnummer in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer entfernt werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Gets the definition from PropVM and stops early if there is none or the item number
        /// check is refused. After that, every path ends the element update through
        /// EndElementUpdate, including a Cancel answer.
        /// </summary>
        protected override bool OnApply()
        {                    
            FastenerDefinition definition = null;
            if (PropVM != null)
            {
                definition = PropVM.GetCurrentDefinition();
            }
            if (definition == null)
            {
                return false;
            }            
            
            // Dummy definitions, which stand for merged multi-part edits, skip the item number
            // check.
            if (!(definition is DummyFastenerDefinition) && !_ItemNumbersManager.CanChangeItemNumber(definition, ConfirmItemNumberOverwrite, ConfirmItemNumberDelete))
            {
                return false;
            }

            // Opens the element update. It is closed by EndElementUpdate inside
            // ReplaceAllEditObjects, ReplaceSameEditObjects, AddFastenerToElement or the cancel
            // branch.
            _Element.BeginUpdate();
            if (_EditMode)
            {
                bool result = false;
                // The user is asked only when the selection mixes families, some matching the
                // chosen one and some not. Example: 5 selected with 2 of the chosen family gives
                // the message counts (5) and (2); Yes replaces all 5, No replaces the 2.
                if (definition is DummyFastenerDefinition || !_EditObjects.Any(o => o.Definition.Family == definition.Family) || _EditObjects.All(o => o.Definition.Family == definition.Family))
                {
                    result = ReplaceAllEditObjects(definition);
                }
                else
                {
                    int temp = _EditObjects.Where(x => x.Definition.Family == definition.Family).Count();
                    string message = string.Format(Text.DB["PLT_FastenersMain_004", "Möchten Sie alle ausgewählten Teile ({0}) ersetzen (Ja) oder nur Teile gleicher Norm ({1}) (Nein)."], _EditObjects.Count, temp);
                    MessageBoxResult res = MessageBox(message, MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                    if (res == MessageBoxResult.Yes) // Yes means replace all selected items
                    {
                        result = ReplaceAllEditObjects(definition);
                    }
                    else if (res == MessageBoxResult.No) // No means replace items having same family
                    {
                        result = ReplaceSameEditObjects(definition);
                    }
                    else // Cancel means return
                    {
                        return EndElementUpdate(false);
                    }

                }

                // The manager is updated only for real definitions. A number is registered when
                // present and removed when absent.
                if (!(definition is DummyFastenerDefinition))
                {
                    if (definition.ItemNumber.HasValue)
                        _ItemNumbersManager.Add(definition);
                    else
                        _ItemNumbersManager.Remove(definition);

                    // Notify changes back to UI
                    _CurrentFastenerVM.NotifyPropertyChanged(nameof(FastenerVM.IsItemNumberValid));
                }

                // Rebuilds MergedData and the tree selection from the replaced edit objects, so
                // the next HasDefinitionChanged compares against the new state.
                SetSelectedProperties();
                NotifyPropertyChanged(nameof(EditModeText));
                return result;
            }

            // Insert path: the item number is registered or removed before the fasteners are
            // added.
            if (definition.ItemNumber.HasValue)
                _ItemNumbersManager.Add(definition);
            else
                _ItemNumbersManager.Remove(definition);

            // Notify changes back to UI
            _CurrentFastenerVM.NotifyPropertyChanged(nameof(FastenerVM.IsItemNumberValid));

            return AddFastenerToElement(definition);
        }

        /// <summary>
        /// For a dummy definition, each fastener is updated on its own with the MergeBack of its
        /// definition and the dummy. It falls back to the dummy when MergeBack returns null, and
        /// the item number is recomputed for each merged result. Any other definition is applied to
        /// all edit objects in one call.
        /// </summary>
        private bool ReplaceAllEditObjects(FastenerDefinition definition)
        {
            ICollection<IFastener> lst = null;
            if (definition is DummyFastenerDefinition)
            {
                foreach (IFastener fastener in _EditObjects)
                {
                    FastenerDefinition mergedDefinition = fastener.Definition.MergeBack(definition);
                    if (mergedDefinition == null) mergedDefinition = definition;

                    FastenerDefinition.ChangeItemNumber(mergedDefinition, new PieceItemNumber(_ItemNumbersManager.GetItemNumberValue(mergedDefinition)));

                    if (lst == null)
                    {
                        lst = new List<IFastener>();
                    }
                    ICollection<IFastener> tmplst = _Element.Source.UpdateFasteners(new List<IFastener> { fastener }, mergedDefinition);
                    // Only the first fastener returned for each single update is kept.
                    if (tmplst.Count > 0)
                    {
                        lst.Add(tmplst.First());
                    }

                }
            }
            else
            {
                lst = _Element.Source.UpdateFasteners(_EditObjects, definition);
            }

            // lst stays null only when the dummy branch ran over no edit objects. In that case the
            // collection is left untouched.
            if (lst != null)
            {
                _EditObjects.Clear();
                foreach (IFastener f in lst)
                {
                    _EditObjects.Add(f);
                }
            }

            return EndElementUpdate(true);
        }
        /// <summary>
        /// Updates only the edit objects whose family equals the chosen one and keeps the original
        /// order. lookUpTable maps each such fastener to its index. Example: [A(M), B(N), C(M)]
        /// with family M gives A→0 and C→2. A returned fastener is put back at its index only if it
        /// is found as a key; otherwise the old object stays.
        /// </summary>
        private bool ReplaceSameEditObjects(FastenerDefinition definition)
        {
            IDictionary<IFastener, int> lookUpTable = new Dictionary<IFastener, int>();
            ICollection<IFastener> tmpLst = new List<IFastener>();
            int iterator = 0;
            foreach (IFastener fastener in _EditObjects)
            {
                if (fastener.Definition.Family == definition.Family)
                {
                    tmpLst.Add(fastener);
                    lookUpTable.Add(fastener, iterator);
                }
                iterator++;
            }
            ICollection<IFastener> newFastenerList = _Element.Source.UpdateFasteners(tmpLst, definition);
            if (newFastenerList != null)
            {
                List<IFastener> lstAllFasteners = _EditObjects.ToList();
                foreach (IFastener f in newFastenerList)
                {
                    int index;
                    if (lookUpTable.TryGetValue(f, out index))
                    {
                        lstAllFasteners[index] = f;
                    }
                }
                _EditObjects.Clear();
                foreach (IFastener f in lstAllFasteners)
                {
                    _EditObjects.Add(f);
                }
            }
            return EndElementUpdate(true);
        }
        /// <summary>
        /// Adds one fastener per selected position, each placed with that position multiplied by
        /// _Rotation.
        /// </summary>
        private bool AddFastenerToElement(FastenerDefinition definition)
        {
            foreach (Matrix3D selected in _SelectedPositions)
            {
                Matrix3D previewMatrix = CreatePreviewMatrix(selected);
                _Element.Source.AddFastener(definition, previewMatrix);
            }
            return EndElementUpdate(true);
        }
        protected Matrix3D CreatePreviewMatrix(Matrix3D selected)
        {
            return selected * _Rotation;
        }

        /// <summary>
        /// Closes the update that OnApply opened. Outside edit mode it then calls the
        /// ClearSelection hook, so the positions just used are dropped.
        /// </summary>
        bool EndElementUpdate(bool isSuccessful)
        {
            _Element.EndUpdate(null);

            if (!EditMode)
            {
                ClearSelection();
            }

            return isSuccessful;
        }

        /// <summary>
        /// Merges all edit object definitions into MergedData and selects the matching tree node.
        /// If no node matches the merged family, a MultiPartPropVM takes over PropVM instead. This
        /// requires at least one edit object, and throws when the merge gives null.
        /// </summary>
        protected void SetSelectedProperties()
        {
            var fastenerDefinitions = _EditObjects.Select(o => o.Definition).ToList();
            FastenerDefinition mergedDefinition = GetMergedDefinition(fastenerDefinitions);
            MergedData = mergedDefinition;
            if (mergedDefinition == null)
            {
                throw new Exception("No merged data");
            }

            FastenerDefinitionFamily family = mergedDefinition.Family;

            // A null family deselects the current node, and the method still goes on to the lookup
            // below.
            if (family == null)
            {
                CurrentFastenerVM?.SetSelection(false);
            }

            var target = RootFastener.FindFastenerVM(family);
            if (target == null)
            {
                PropVM = new MultiPartPropVM(mergedDefinition, _EditObjects, RootFastener);
                return;
            }

            // Set current DN size
            var lstDims = target.NominalDimensions;

            if (lstDims.Count > 0)
            {
                // The literal "Different" in the merged data is mapped to Text.Different before
                // matching. A null merged value selects the Undefined entry instead.
                var mergNomDimension = mergedDefinition.NomDimension == "Different" ? Text.Different : mergedDefinition.NomDimension;
                target.SelectedNomDimension = mergedDefinition.NomDimension == null ? NominalDimensionVM.Undefined :
                    lstDims.SingleOrDefault(dim => (dim.StandardDimension == mergNomDimension));
            }
            // set variant
            var lstVariants = target.FastenerVariants;
            if (lstVariants.Count > 0)
            {
                var mergVariant = mergedDefinition.Variant == "Different" ? Text.Different : mergedDefinition.Variant;
                target.SelectedFastenerVariant = mergedDefinition.Variant == null ? VariantsVM.Undefined :
                    lstVariants.SingleOrDefault(variants => (variants.InternalName == mergVariant));
            }

            var dimensionsVM = target.CurrentDimensionVM;
            if (dimensionsVM != null)
            {
                dimensionsVM.SelectedStdLength = mergedDefinition.Length;
                dimensionsVM.ClampSize = mergedDefinition.ClampSize;
            }

            target.SelectedMaterial = mergedDefinition.Material;
            target.ItemNumber = mergedDefinition.ItemNumber;

            // Selection is set last, after all the dimension, variant, material and item number
            // values are in place.
            target?.SetSelection(true);
        }

        /// <summary>
        /// Starts from the first definition and merges every item into it, including the first
        /// itself. Example: [a, b] gives a.MergeWith(a).MergeWith(b). An empty collection makes
        /// First throw.
        /// </summary>
        private static FastenerDefinition GetMergedDefinition(ICollection<FastenerDefinition> variants)
        {
            FastenerDefinition mergedDefinition = variants.First();
            foreach (FastenerDefinition item in variants)
            {
                mergedDefinition = mergedDefinition.MergeWith(item);
            }
            return mergedDefinition;
        }

        #endregion

        #region Bindable Properties
        public bool EditMode
        {
            get
            {
                return _EditMode;
            }
        }

        /// <summary>
        /// Example: one object gives "(1) " with the singular text, and three objects give "(3) "
        /// with the different or same text from IsDiffDefInEditMode. Insert mode, with no edit
        /// objects, gives an empty string.
        /// </summary>
        public string EditModeText
        {
            get
            {
                if (_EditObjects != null)
                {
                    if (_EditObjects.Count == 1)
                    {
                        return string.Format("({0}) ", _EditObjects.Count) + Text.DB["PLT_FastenersMain_006", "Objekt ausgewählt"];
                    }

                    string tmp = string.Format("({0}) ", _EditObjects.Count);
                    if (IsDiffDefInEditMode)
                    {
                        tmp += Text.DB["PLT_FastenersMain_007", "Unterschiedliche Objekte ausgewählt"];
                    }
                    else
                    {
                        tmp += Text.DB["PLT_FastenersMain_008", "Objekte ausgewählt"];
                    }
                    return tmp;
                }

                return string.Empty;
            }
        }
        public bool IsDiffDefInEditMode
        {
            get
            {
                // Only a selection of two or more can differ. It counts as different when the
                // merge gives null or an invalid definition.
                if (_EditObjects != null && _EditObjects.Count > 1)
                {
                    var fastenerDefinitions = _EditObjects.Select(o => o.Definition).ToList();

                    FastenerDefinition mergedDefinition = GetMergedDefinition(fastenerDefinitions);
                    return mergedDefinition == null || !mergedDefinition.Valid;
                }
                return false;
            }
        }

        /// <summary>
        /// Gate checked by UpdatePreviewAndGraphic. Restoreselection and
        /// UpdateCurrentFastenerProperties lower it while they set several properties, then raise
        /// it again.
        /// </summary>
        public bool IsPreviewUpdateRequested { get; private set; } = true;

        protected virtual void UpdatePreview()
        {

        }
        /// <summary>
        /// Callback handed to the tree view models. While the gate is down it does nothing;
        /// otherwise it rebuilds the preview and, when asked, the selection graphic.
        /// </summary>
        protected void UpdatePreviewAndGraphic(bool updateSelectionGraphic)
        {
            if (!IsPreviewUpdateRequested)
                return;

            UpdatePreview();
            if (updateSelectionGraphic)
            {
                UpdateSelectionGraphic();
            }
        }

        public ICollection<GeometryPreviewItem3D> CurrentPreviewItems
        {
            get
            {
                return _CurrentPreviewItems;
            }
            set
            {
                if (_CurrentPreviewItems != value)
                {
                    _CurrentPreviewItems = value;
                    NotifyPropertyChanged("CurrentPreviewItems");
                }
            }
        }

        /// <summary>
        /// Updates the graphic representing the current selection
        /// </summary>
        protected virtual void UpdateSelectionGraphic()
        {

        }
        /// <summary>
        /// Hook called by EndElementUpdate in insert mode; the base does nothing.
        /// </summary>
        protected virtual void ClearSelection()
        {

        }

        public MaterialLib MaterialLibrary { get; }
        public FasternerRootVM RootFastener { get { return _RootFastener; } }

        /// <summary>
        /// The fastener to re-select after a search. It is set whenever a node becomes current, and
        /// when a non-empty search text is entered.
        /// </summary>
        FastenerVM _LastSelectedNorm;
        FastenerVM _CurrentFastenerVM;
        public FastenerVM CurrentFastenerVM
        {
            get
            {
                return _CurrentFastenerVM;
            }
            set
            {
                // Changes are ignored while RootFastener is searching. The previous node's
                // dimensions VM and its selected standard length are passed to
                // SetDimensionAndLength of the new node, so compatible sizes carry over.
                if (_CurrentFastenerVM != value && !RootFastener.IsSearching)
                {
                    //Get last dimensions and length to set them up for new fastener
                    IDimensionsVM lastDimensionsVM = _CurrentFastenerVM?.CurrentDimensionVM;
                    Millimeter lastClampSize = lastDimensionsVM?.SelectedStdLength;

                    _CurrentFastenerVM = value;

                    if (_CurrentFastenerVM != null)
                    {
                        _CurrentFastenerVM.IsSelected = true;
                        _LastSelectedNorm = _CurrentFastenerVM;
                    }

                    // Dimensions are carried over before the preview is rebuilt, so the preview
                    // shows the carried-over sizes. PropVM and the notifications follow after
                    // that.
                    _CurrentFastenerVM?.SetDimensionAndLength(lastDimensionsVM, lastClampSize);

                    UpdatePreviewAndGraphic(true);
                    PropVM = CurrentFastenerVM;
                    NotifyPropertyChanged("CurrentFastenerVM");
                    NotifyPropertyChanged(nameof(IsMaterialsAvailable));
                }
            }
        }

        IPropertyVM _PropVM;

        /// <summary>
        /// Holds either a FastenerVM or a MultiPartPropVM. CanApply, OnApply, HasDefinitionChanged
        /// and IsMaterialEditable all read their definition or material from it.
        /// </summary>
        public IPropertyVM PropVM
        {
            get
            {
                return _PropVM;
            }
            set
            {
                if (_PropVM != value)
                {
                    _PropVM = value;
                    NotifyPropertyChanged("PropVM");
                }
            }
        }

        public ICollection<Material> FastenerMaterials { get; }
        public bool IsMaterialsAvailable
        {
            get
            {
                return IsMaterialEditable();
            }
        }

        /// <summary>
        /// True for a norm part FastenerVM, or a MultiPartPropVM, whose material is set and is not
        /// Material.Unknown.
        /// </summary>
        bool IsMaterialEditable()
        {
            FastenerVM vm = PropVM as FastenerVM;
            if (vm != null && vm.IsNormPart && vm.SelectedMaterial != null && vm.SelectedMaterial != Material.Unknown)
            {
                return true;
            }

            MultiPartPropVM multiVM = PropVM as MultiPartPropVM;
            if (multiVM != null && multiVM.SelectedMaterial != null && multiVM.SelectedMaterial != Material.Unknown)
            {
                return true;
            }

            return false;
        }

        #endregion
        #region Methods

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the search processor is disposed. Later calls do nothing once _Disposed is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_Disposed)
            {
                if (disposing)
                {
                    _procesor.Dispose();
                }
                _Disposed = true;
            }
        }

        #region Search

        string _SearchText;

        public string SearchText
        {
            get
            {
                return _SearchText;
            }
            set
            {
                if (_SearchText != value)
                {
                    // Remembers the current node when a non-empty text arrives, before the search
                    // reshapes the tree, so ExpandSelectedItem can find it again.
                    if (!String.IsNullOrEmpty(value) && CurrentFastenerVM != null)
                    {
                        _LastSelectedNorm = CurrentFastenerVM;
                    }

                    _SearchText = value;
                    NotifyPropertyChanged("SearchText");

                }
            }
        }

        ICommand _CmdSearch;

        /// <summary>
        /// Built once on first use. For a string parameter it deselects everything at ContextIdle
        /// priority, awaits the search, then expands and re-selects at ApplicationIdle priority.
        /// The command is enabled only while RootFastener.BackupPiecesCount is non-zero.
        /// </summary>
        public ICommand CmdSearch
        {
            get
            {
                if (_CmdSearch == null)
                {
                    _CmdSearch = new RelayCommand(
                        async param =>
                        {
                            if (!(param is string searchString))
                                return;

                            await Dispatcher.CurrentDispatcher.InvokeAsync(() => DeselectAllItems(),
                                DispatcherPriority.ContextIdle);

                            await SearchCommandAsync(searchString);

                            await Dispatcher.CurrentDispatcher.InvokeAsync(() => ExpandSelectedItem(),
                                DispatcherPriority.ApplicationIdle);
                        },
                        new Predicate<object>[]
                        {
                            param =>
                            {
                                return RootFastener.BackupPiecesCount != 0;
                            }
                        });
                }
                return _CmdSearch;
            }
        }

        private void DeselectAllItems()
        {
            foreach (var fastenerPiece in RootFastener.FastenerPieces) fastenerPiece.DeSelectTillEnd();
        }

        /// <summary>
        /// The remembered node is expanded up to the root and made current again, but only if it is
        /// still reachable under one of the top-level pieces.
        /// </summary>
        private void ExpandSelectedItem()
        {
            if (_LastSelectedNorm != null)
            {
                _LastSelectedNorm.ExpandTillRoot();
                foreach (var fastenerPiece in RootFastener.FastenerPieces)
                    if (IsItemVisibleInView(fastenerPiece, _LastSelectedNorm))
                    {
                        CurrentFastenerVM = _LastSelectedNorm;
                        return;
                    }
            }
        }
        /// <summary>
        /// Depth-first search through Children, comparing by reference equality.
        /// </summary>
        private bool IsItemVisibleInView(FastenerVM fastener, FastenerVM toCompare)
        {
            if (fastener == toCompare) return true;
            foreach (var fastenerChild in fastener.Children)
                if (IsItemVisibleInView(fastenerChild, toCompare)) return true;
            return false;
        }
        /// <summary>
        /// Runs PerformSearch through the processor with a fresh token source and returns its
        /// count. Any exception is logged, and the method then returns -1.
        /// </summary>
        protected async Task<int> SearchCommandAsync(string searchString)
        {
            try
            {
                var tokenSource = new CancellationTokenSource();
                Func<int> pieceRootFunc = () => (RootFastener.PerformSearch(searchString, tokenSource.Token));
                return await _procesor.ExecuteOneTask(pieceRootFunc, tokenSource);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
            return -1;
        }

        #endregion

        #region Filtering

        bool _IsFilterChecked;

        public bool IsFilterChecked
        {
            get
            {
                return _IsFilterChecked;
            }
            set
            {
                if (_IsFilterChecked != value)
                {
                    _IsFilterChecked = value;
                    NotifyPropertyChanged("IsFilterChecked");
                }
            }
        }

        ICommand _CmdFilter;

        /// <summary>
        /// Pressing the filter that is already active switches back to None. Example: with
        /// StandardNorms active, StandardNorms again gives None and IsFilterChecked becomes false.
        /// Parameters that are not FilterTypes are ignored.
        /// </summary>
        public ICommand CmdFilter
        {
            get
            {
                if (_CmdFilter == null)
                {
                    _CmdFilter = new RelayCommand(param =>
                    {
                        if (param is FilterTypes filter)
                        {
                            if (FilterType == filter)
                            {
                                filter = FilterTypes.None;
                            }
                        }
                        else
                        {
                            return;
                        }

                        switch (filter)
                        {
                            case FilterTypes.StandardNorms:
                                FilterItems(filter);
                                IsFilterChecked = true;
                                break;
                            case FilterTypes.Manufacturer:
                                FilterItems(filter);
                                IsFilterChecked = true;
                                break;
                            case FilterTypes.None:
                                FilterItems(filter);
                                IsFilterChecked = false;
                                break;
                        }
                    },

                    new Predicate<object>[]
                    {
                        param =>
                        {
                            return true;
                        }
                    });
                }
                return _CmdFilter;
            }
        }

        /// <summary>
        /// Setting FilterType also records the previous filter in OldFilterType. The criteria are
        /// then applied to the tree and the current node is deselected.
        /// </summary>
        private void FilterItems(FilterTypes type)
        {
            FilterType = type;
            RootFastener.ApplyCriteria(type);

            CurrentFastenerVM?.SetSelection(false);
        }

        ICommand _CmdResetFilter;

        /// <summary>
        /// Switches between None and the last filter. Example: with Manufacturer active, the first
        /// press sets None and stores Manufacturer as old; the second press applies Manufacturer
        /// again.
        /// </summary>
        public ICommand CmdResetFilter
        {
            get
            {
                if (_CmdResetFilter == null)
                {
                    _CmdResetFilter = new RelayCommand(param =>
                    {
                        if (FilterType == FilterTypes.None)
                        {
                            FilterItems(OldFilterType);
                        }
                        else
                        {
                            IsFilterChecked = false;
                            FilterItems(FilterTypes.None);
                        }
                    },
                    new Predicate<object>[]
                    {
                        param =>
                        {
                            return true;
                        }
                    });
                }
                return _CmdResetFilter;
            }
        }

        FilterTypes _FilterType;

        public FilterTypes FilterType
        {
            get
            {
                return _FilterType;
            }
            set
            {
                // The old value is stored only on a real change, which is what lets CmdResetFilter
                // switch back.
                if (_FilterType != value)
                {
                    OldFilterType = _FilterType;
                    _FilterType = value;
                    NotifyPropertyChanged("FilterType");
                }
            }
        }

        FilterTypes _OldFilterType;

        public FilterTypes OldFilterType
        {
            get
            {
                return _OldFilterType;
            }
            set
            {
                if (_OldFilterType != value)
                {
                    _OldFilterType = value;
                    NotifyPropertyChanged("OldFilterType");
                }
            }
        }

        #endregion

        #region Clamp Distance

        ICommand _CmdMeasureDistance;
        /// <summary>
        /// Built once on first use. The command is enabled only for a dimensions VM that offers a
        /// clamp size. Snapping is stopped so the pick does not collide with it, and Escape cancel
        /// is turned off while the editor asks for the distance.
        /// </summary>
        public ICommand CmdMeasureDistance
        {
            get
            {
                if (_CmdMeasureDistance == null)
                {
                    _CmdMeasureDistance = new RelayCommand(param =>
                    {
                        if (param is IDimensionsVM dimensionsVM)
                        {
                            // Stop any interaction so we don't interfere with the distance measirung
                            // This will be always face or whatever, doesn't matter specifically
                            StopSelection();
                            IsEscapeCancelActive = false;
                            Millimeter distance = _Editor.GetDistance();
                            IsEscapeCancelActive = true;
                            // Snapping is restarted, and the clamp size set, only when a valid
                            // distance comes back.
                            if (distance != Millimeter.Invalid)
                            {
                                // Restart snapping
                                StartSelection(PositionSelectionMode.Face);
                                dimensionsVM.ClampSize = distance;
                            }
                        }
                    },
                    new Predicate<object>[]
                    {
                        param =>
                        {
                            return param is IDimensionsVM dimensionsVM && dimensionsVM.IsClampSizeAvailable;
                        }
                    });
                }
                return _CmdMeasureDistance;
            }
        }

        #endregion

        #region Label

        ICommand _CmdOnlyLabelMode;
        ICommand _CmdOnlyPrefixMode;
        LabelMode _CurrentLabelMode;
        /// <summary>
        /// From Both it switches to OnlyPrefix. Otherwise it switches to Both when the current mode
        /// differs from the parameter, and does nothing when it equals it. Parameters that are not
        /// LabelMode are ignored.
        /// </summary>
        public ICommand CmdOnlyLabelMode
        {
            get
            {
                if (_CmdOnlyLabelMode == null)
                {
                    _CmdOnlyLabelMode = new RelayCommand(param =>
                    {
                        if (param is LabelMode labelMode)
                        {
                            if (CurrentLabelMode == LabelMode.Both)
                            {
                                CurrentLabelMode = LabelMode.OnlyPrefix;
                            }
                            else if (CurrentLabelMode != labelMode)
                            {
                                CurrentLabelMode = LabelMode.Both;
                            }
                        }
                    },
                    new Predicate<object>[]
                    {
                        param =>
                        {
                            return true;
                        }
                    });
                }
                return _CmdOnlyLabelMode;
            }
        }
        /// <summary>
        /// The mirror of CmdOnlyLabelMode: from Both it switches to OnlyLabel, otherwise to Both
        /// when the current mode differs from the parameter.
        /// </summary>
        public ICommand CmdOnlyPrefixMode
        {
            get
            {
                if (_CmdOnlyPrefixMode == null)
                {
                    _CmdOnlyPrefixMode = new RelayCommand(param =>
                    {
                        if (param is LabelMode labelMode)
                        {
                            if (CurrentLabelMode == LabelMode.Both)
                            {
                                CurrentLabelMode = LabelMode.OnlyLabel;
                            }
                            else if (CurrentLabelMode != labelMode)
                            {
                                CurrentLabelMode = LabelMode.Both;
                            }
                        }
                    },
                    new Predicate<object>[]
                    {
                        param =>
                        {
                            return true;
                        }
                    });
                }
                return _CmdOnlyPrefixMode;
            }
        }
        public LabelMode CurrentLabelMode
        {
            get
            {
                return _CurrentLabelMode;
            }
            set
            {
                if (_CurrentLabelMode != value)
                {
                    _CurrentLabelMode = value;
                    // Every change is pushed to the whole tree before it is announced.
                    RootFastener.ApplyLabelMode(_CurrentLabelMode);
                    NotifyPropertyChanged("CurrentLabelMode");
                }
            }
        }

        #endregion


        public enum SelectionMode : int
        {
            None,
            Face,
            Hole
        }

        /// <summary>
        /// Needs PropVM to give a definition and MergedData to be set. For a dummy definition, the
        /// six fields ItemNumber, NomDimension, Variant, Length, ClampSize and Material are
        /// compared one by one. A real definition counts as changed only if it is valid and not
        /// equal to MergedData.
        /// </summary>
        private bool HasDefinitionChanged()
        {
            FastenerDefinition definition;
            if (PropVM != null)
            {
                definition = PropVM.GetCurrentDefinition();
            }
            else return false;

            if (definition == null)
            {
                return false;
            }

            if (definition is DummyFastenerDefinition)
            {
                if (MergedData.ItemNumber != ((DummyFastenerDefinition)definition).ItemNumber) return true;
                if (MergedData.NomDimension != ((DummyFastenerDefinition)definition).NomDimension) return true;
                if (MergedData.Variant != ((DummyFastenerDefinition)definition).Variant) return true;
                if (MergedData.Length != ((DummyFastenerDefinition)definition).Length) return true;
                if (MergedData.ClampSize != ((DummyFastenerDefinition)definition).ClampSize) return true;
                if (MergedData.Material != ((DummyFastenerDefinition)definition).Material) return true;
            }
            else
            {
                if (!definition.Valid) return false;
                if (!MergedData.Equals(definition)) return true;
            }
            return false;
        }

        /// <summary>
        /// The base supplies no tree, which leaves RootFastener null; subclasses return the tree to
        /// show.
        /// </summary>
        protected virtual FastenerDataTree GetDefinitionsTree(IApplication app)
        {
            return null;
        }

        #endregion

        ICommand _CmdGetItemNumber;

        public ICommand CmdGetItemNumber
        {
            get
            {
                if (_CmdGetItemNumber == null)
                    _CmdGetItemNumber = new RelayCommand(o =>
                    {
                        ReadItemNumberFromERP();
                    });

                return _CmdGetItemNumber;
            }
        }

        public Visibility ERPVisibility
        {
            get
            {
                if (_ErplusSystem == null)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs only with an ERP system and a current norm part. It looks the item up by the
        /// current Label with an empty second argument. A PieceItemNumber is assigned; any other
        /// non-empty kind shows a warning, and ItemNumber.Empty leaves the number as it was.
        /// </summary>
        void ReadItemNumberFromERP()
        {
            if (_ErplusSystem == null || CurrentFastenerVM == null || !CurrentFastenerVM.IsNormPart) return;

            if (_ErplusSystem != null)
            {
                if (!_ErplusSystem.Connect(out string message))
                {
                    MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            ItemNumber standardItemNumber = _ErplusSystem.FindItem(CurrentFastenerVM?.Label, string.Empty);
            
            if (standardItemNumber != ItemNumber.Empty)
            {
                if (standardItemNumber is PieceItemNumber number)
                {
                    CurrentFastenerVM.ItemNumber = number;
                }
                else
                {
                    string msg = Text.DB["PLT_FastenersMain_011", "Ausgewählte Artikelnummer ist nicht vom PIECE Typ"];
                    MessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
