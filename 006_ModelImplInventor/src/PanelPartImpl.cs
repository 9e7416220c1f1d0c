/*
 * Base for panel parts placed in Inventor, tying an occurrence to its panel part definition.
 * Thickness lives in a user parameter named "Thickness" that is exposed as a property. The
 * definition ID is stored in the occurrence's gen data, while body version and edge insets are
 * stored in the definition's gen data. A new part is set up from its definition. An existing
 * occurrence instead recovers its extrude bodies and sketch by fixed platform IDs. Derived classes
 * supply trims and material updates.
 */
using System;
using System.Collections.Generic;
using I = Inventor;
using M = PRIBEREN.Model;
using MD = PRIBEREN.Model.Data;
using MDU = PRIBEREN.Model.Data.Units;
using MG = PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor
{
    internal abstract class PanelPartImpl : M.PartImpl, M.IPanelPart
    {
        /// <summary>
        /// Latest body layout version; the stored BodyVersion reads as 0 when never set.
        /// </summary>
        protected const Int32 _BodyCurrentVersion = 2;
        protected static readonly M.PlatformObjectID _Body1_ID = new M.PlatformObjectID("Extrude", 1);
        protected static readonly M.PlatformObjectID _Body2_ID = new M.PlatformObjectID("Extrude", 2);
        protected static readonly M.PlatformObjectID _SketchID = new M.PlatformObjectID("sketch", 2);

        private const string _KeyPanelPartInsets = "PanelPartInsets";
        /// <summary>
        /// Adds only non-null items, so bodies that are not found leave no null entries in the
        /// list.
        /// </summary>
        internal static void bp<T>(List<T> list, T item)
        {
            if (item != null) {
                list.Add(item);
            }
        }
        protected readonly List<I.ExtrudeFeature> _Bodies = new List<I.ExtrudeFeature>();
        protected readonly ModelParameterMM _Thickness = new ModelParameterMM("Thickness", true);
        protected I.PlanarSketch _Sketch;

        internal PanelPartImpl(M.IPanelPartDefinition definition, M.IPanel parent)
            : base(definition, new PlatformObjects.InvPanelPartOccurrence(), parent)
        {
            // Init must come first, so the thickness assignment reaches the bound parameter; set
            // earlier, it would stay cached and be replaced by an existing parameter's value.
            Init(true);
            Thickness = definition.Thickness;
            PartDefinitionId = definition.Id;
            // The native definition gets a phantom BOM structure.
            InvOccurrenceHelper.NativeDefinition(PlatformObject).BOMStructure = I.BOMStructureEnum.kPhantomBOMStructure;
        }

        internal PanelPartImpl(M.IPanelPartDefinition definition, I.ComponentOccurrence occurrence, M.IPanel parent)
            : base(definition, new PlatformObjects.InvPanelPartOccurrence(occurrence), parent)
        {
            // An existing occurrence keeps its stored thickness and definition ID; only bodies and
            // sketch are looked up below.
            Init(false);
        }

        private void Init(bool firstTime)
        {
            _Thickness.Init(InvOccurrenceHelper.NativeDefinition(PlatformObject));
            // A null from ReadObject, meaning nothing stored under the key, gives an empty inset
            // set.
            Insets = PRIBEREN.Model.Data.BinaryDataFactory.ReadObject<PanelPartInsets>(DefinitionGenData, _KeyPanelPartInsets) ?? new PanelPartInsets();
            if (!firstTime) {
                bp(_Bodies, PlatformObject.GetComponentById<I.ExtrudeFeature>(_Body1_ID));
                bp(_Bodies, PlatformObject.GetComponentById<I.ExtrudeFeature>(_Body2_ID));
                _Sketch = PlatformObject.GetComponentById<I.PlanarSketch>(_SketchID);
            }
        }

        private static M.PanelPartDefinitionID GetDefinitionID(M.IGenData gen)
            => new M.PanelPartDefinitionID(gen.Get("PartDefinitionId", Guid.Empty));
        internal static M.PanelPartDefinitionID GetDefinitionID(I.ComponentOccurrence occurrence)
            => PanelPartImpl.GetDefinitionID(InvOccurrence.GetGenData(occurrence, false));
        
        public override M.Tag Tag 
        { get { return base.Tag; } set { base.Tag = value; PlatformObject.IsBomFantom = true; } }

        internal Int32 BodyVersion
        {
            get { return DefinitionGenData.Get("BodyVersion", default(Int32)); }
            set { DefinitionGenData.Set("BodyVersion", value); }
        }

        internal M.PanelPartDefinitionID PartDefinitionId 
        {  get { return GetDefinitionID(OccurrenceGenData); } set { OccurrenceGenData.Set("PartDefinitionId", value == null ? Guid.Empty : value.Value); } }
        
        public M.IPanel Parent => base.Parent as M.IPanel;

        public virtual M.IPanelPartDefinition Definition 
        { get { return base.Definition as M.IPanelPartDefinition; }
          set { 
                // Assigning the current definition returns early, skipping the material update.
                if (Definition == value) {
                    return;
                }
                // The ID is stored before the base definition changes; thickness is copied only
                // from a non-null definition, but the material is updated either way.
                PartDefinitionId = value == null ? null : value.Id;
                base.Definition = value;
                if (Definition != null) {
                    Thickness = Definition.Thickness;
                }
                UpdateMaterial(); 
            }
        }

        public MDU.Millimeter Thickness
        { get { return _Thickness.Value; } set { _Thickness.Value = value; } }

        /// <summary>
        /// Uses the definition's thickness, not the part's own parameter value.
        /// </summary>
        public override String CreateDisplayName() => String.Format("{0} - {1}", Definition.Name, Definition.Thickness);

        /// <summary>
        /// Thickness and material name, as the panel joins them per part.
        /// </summary>
        public override String CalculateDefinitionHash() => Thickness + Definition.Material.InternalName;

        public override bool IsBodyValid 
        { get { return _Bodies.Count > 0; } }

        /// <summary>
        /// Each delete is wrapped separately, so one failing body or attribute set does not stop
        /// the rest; the list and sketch are reset regardless.
        /// </summary>
        internal virtual void DeleteBody()
        {
            foreach (var body in _Bodies) {
                try { Helpers.AttributeHelper.DeleteAttributeSet(body); } catch { }
                try
                {
                    body.Delete();
                }
                catch { }
            }
            _Bodies.Clear();
            if (_Sketch != null) {
                try { Helpers.AttributeHelper.DeleteAttributeSet(_Sketch); } catch { }
                try
                {
                    _Sketch.Delete();
                }
                catch { }
            }
            _Sketch = null;
        }

        public abstract IEnumerable<Double> GetTrims(MG.Loop3D loop, Boolean invertTrim);

        protected abstract void UpdateMaterial();

        public override void UpdateMachinings()
        {
        }
       
        private PanelPartInsets Insets { get; set; }
        public void SetInset(M.PanelEdgeID panelEdgeId, MDU.Millimeter value)
        {
            // The count before the change decides whether an emptied set must be cleared from gen
            // data.
            var count = Insets.Count;
            // An inset equal to the definition trim is dropped, since GetInset falls back to the
            // trim anyway, so only real overrides are stored.
            if (value == null || value == Definition.Trim) {
                Insets.Remove(panelEdgeId);
            } else {
                Insets.Set(panelEdgeId, value);   
            }
            // Example: the only stored inset set back to the trim makes the count go from 1 to 0,
            // so the key is cleared; a set that was already empty writes nothing.
            if (Insets.Count > 0) {
                MD.BinaryDataFactory.WriteObject(DefinitionGenData, _KeyPanelPartInsets, Insets);
            } else if (count > 0) {
                DefinitionGenData.Clear(_KeyPanelPartInsets);
            }
        }
        
        public MDU.Millimeter GetInset(M.PanelEdgeID panelEdgeId)
        {
            var inset = Insets.Get(panelEdgeId);
            if (inset != null) {
                return inset;
            }
            // Falls back to the definition trim, then to Millimeter.Null when no trim is set.
            return Definition.Trim ?? MDU.Millimeter.Null;
        }
        
        public void ClearInsets()
        {
            // Stored data and the in-memory set are both reset, so later reads match.
            DefinitionGenData.Clear(_KeyPanelPartInsets);
            Insets = new PanelPartInsets();
        }
    }
}
