namespace Model.Impl.Inventor.PlatformObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIBEREN.Model.PlatformObjects;
    using global::Inventor;
    using PRIBEREN.Model.Enums;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Definitions;

    /// <summary>
    /// Implementes IBarMultiplePartSegmentPlatformObject (not active in PRIBEREN 4.13.2) for Inventor.
    /// 
    /// It has special "part" and "split part" (not active in PRIBEREN 4.13.2)properties.
    /// </summary>
    public class InvBarPartMultipleSegmentOccurence : InvAssemblyOccurrence, IBarMultiplePartSegmentPlatformObject
    {
        private readonly BarPartSegmentProps _Props;
        /// <summary>
        /// Unlike the base class, this list is filled only once, while it is empty, and CreateChild
        /// adds to it afterwards.
        /// </summary>
        private readonly List<IPlatformObject> _Children = new List<IPlatformObject>();

        internal InvBarPartMultipleSegmentOccurence()
            : base(ElementComponentType.BarPart)
        {
            _Props = new BarPartSegmentProps(NativeDefinition);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="occurrence">occurence</param>
        public InvBarPartMultipleSegmentOccurence(ComponentOccurrence occurrence)
            : base(ElementComponentType.BarPart, occurrence)
        {
            _Props = new BarPartSegmentProps(NativeDefinition);
        }

        /// <summary>
        /// Children of part
        /// </summary>
        public override IReadOnlyCollection<IPlatformObject> Children
        {
            get
            {
                if (_Children.Count == 0)
                {
                    foreach (ComponentOccurrence occurrence in Definition.GetOccurrences())
                    {
                        _Children.Add(new InvBarPartSegmentOccurence(occurrence));
                    }
                }
                return _Children;
            }
        }

        /// <summary>
        /// Get and Set of StartAdditionalLen
        /// </summary>
        public Millimeter StartAdditionalLen
        {
            get
            {
                return _Props.StartAdditionalLen.Value;
            }

            set
            {
                // A new value is applied only if it is larger than the current one or equals
                // Millimeter.Null, so smaller nonzero values are ignored. When applied, it is
                // copied to every child segment.
                if (value > StartAdditionalLen || value == Millimeter.Null) // always dominate bigger values
                {
                    _Props.StartAdditionalLen.Value = value;

                    foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                    {
                        element.StartAdditionalLen = value;
                    }
                }
            }
        }

        /// <summary>
        /// Get and Set of EndAdditionalLen 
        /// </summary>
        public Millimeter EndAdditionalLen
        {
            get
            {
                return _Props.EndAdditionalLen.Value;
            }

            set
            {
                if (value > EndAdditionalLen || value == Millimeter.Null) // always dominate bigger values
                {
                    _Props.EndAdditionalLen.Value = value;

                    foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                    {
                        element.EndAdditionalLen = value;
                    }
                }
            }
        }

        /// <summary>
        /// CutLength of a part
        /// </summary>
        public Millimeter CutLength
        {
            get
            {
                return _Props.CutLength.Value;
            }

            private set
            {
                _Props.CutLength.Value = value;
            }
        }

        private const string DefinitionOccurenceIdName = "DefinitionOccurenceId";

        /// <summary>
        /// Which part occurrence of the bar definition this segment is, kept on the occurrence.
        /// </summary>
        public BarPartDefinitionOccurenceID BarPartDefinitionOccurenceID
        {
            get { return new BarPartDefinitionOccurenceID(ObjectData.Get(DefinitionOccurenceIdName, Guid.Empty)); }
            set { ObjectData.Set(DefinitionOccurenceIdName, value.Value); }
        }

        /// <summary>
        /// The gaps of the first child; setting one sets it on every child.
        /// </summary>
        public Millimeter StartGap
        {
            get { return Children.Cast<IBarPartSegmentPlatformObject>().First().StartGap; }
            set
            {
                foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                    element.StartGap = value;
            }
        }

        public Millimeter EndGap
        {
            get { return Children.Cast<IBarPartSegmentPlatformObject>().First().EndGap; }
            set
            {
                foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                    element.EndGap = value;
            }
        }

        /// <summary>
        /// Machinings are built in the children's parts.
        /// </summary>
        public PRIBEREN.Model.Machinings.IMachiningGenerator MachiningGenerator => Model.Impl.Inventor.Machinings.InvMachiningGenerator.Instance;

        /// <summary>
        /// Each child orders the machining features of its own part.
        /// </summary>
        public void ReorderMachinings(IReadOnlyList<PRIBEREN.Model.Machinings.IMachining> orderedMachinings)
        {
            foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                element.ReorderMachinings(orderedMachinings);
        }

        /// <summary>
        /// The first child's plane.
        /// </summary>
        public PRIBEREN.NetMath.Plane GetPlaneAt(AxisPointType position)
        {
            return Children.Cast<IBarPartSegmentPlatformObject>().FirstOrDefault()?.GetPlaneAt(position);
        }

        /// <summary>
        /// The bodies are the children's; each child builds or deletes its own.
        /// </summary>
        public void GenerateBody(IInstanceDefinition definition)
        {
            foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                element.GenerateBody(definition);
        }

        public void DeleteBody()
        {
            foreach (IBarPartSegmentPlatformObject element in Children.Cast<IBarPartSegmentPlatformObject>())
                element.DeleteBody();
        }

        internal const string PanelThicknessName = @"PanelThickness";

        /// <summary>
        /// Get and set part property BaseLength
        /// </summary>
        public Millimeter BaseLength 
        {
            get 
            { 
                var val = _Props.BaseLength.Value;
                // When this part has no value of its own, the first child's length is used; this
                // throws if there are no children.
                if (val == Millimeter.Null)
                {
                    val = Children.Cast<IBarPartSegmentPlatformObject>().First().BaseLength;
                }
                return val;
            }

            set
            {
                _Props.BaseLength.Value = value;
                foreach (var child in Children.Cast<IBarPartSegmentPlatformObject>())
                {
                    child.BaseLength = value;
                }
            }
        }
        
        /// <summary>
        /// Get and set part property PanelThickness
        /// </summary>
        public Millimeter PanelThickness 
        { 
            // An unset thickness reads back as -1 mm.
            get { return new Millimeter(DefinitionData.Get(PanelThicknessName, -1.0)); }
            set { DefinitionData.Set(PanelThicknessName, value.Value); }
        }

        /// <summary>
        /// Get and set of profile ID
        /// </summary>
        public int ProfileIndex
        {
            get
            {
                return 0;
            }
            set
            {
                throw new Exception("Wrong call");
            }
        }

        /// <summary>
        /// Hopefully bar part child contains one occurence of bar part segment
        /// </summary>
        /// <returns></returns>
        public override IPlatformObject CreateChild()
        {
            var newInvBarPartSegmenttOccurence = new InvBarPartSegmentOccurence();
            _Children.Add(newInvBarPartSegmenttOccurence);
            return newInvBarPartSegmenttOccurence;
        }

        /// <summary>
        /// Update the cut length (internaly)
        /// </summary>
        public void UpdateCutLength()
        {
            // The document is updated before the segment bodies are read so that the length
            // reflects the current geometry.
            Definition.UpdateDocument();

            var listOfSurfaceBodies = new List<SurfaceBody>();
            // Only children already in the cached list are measured, and segments without a body
            // are skipped.
            foreach (IPlatformObject child in _Children)
            {
                var _child = child as InvBarPartSegmentOccurence;
                var surfaceBodyChild = _child.SurfaceBody;
                if(surfaceBodyChild != null)
                {
                    listOfSurfaceBodies.Add(surfaceBodyChild);
                }
            }
            
            CutLength = Helpers.GeometryHelper.GetZExtentionLength(listOfSurfaceBodies);
        }

        /// <summary>
        /// Create referenced copy of this object
        /// </summary>
        /// <returns></returns>
        public override IPlatformObject CreateReferencedCopy()
        {
            throw new NotSupportedException();
        }
    }
}
