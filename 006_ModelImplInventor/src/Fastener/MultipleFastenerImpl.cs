/*
 * Implements a fastener built from several single-fastener parts under one Inventor assembly
 * occurrence. Two constructors create or copy the assembly occurrence and then create a
 * SingleFastenerImpl for each part, passing this as the parent. The third adopts an existing
 * occurrence and attaches a child for each of its part occurrences. Assigning a new Definition
 * removes every current child and builds new ones from the new parts. UpdateBody places each child
 * by an offset computed from its part, and it does nothing once IsBodyGenerated is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using IFastener = PRIBEREN.Model.IFastener;
using IGroup = PRIBEREN.Model.IGroup;
using IInstance = PRIBEREN.Model.IInstance;
using IMachining = PRIBEREN.Model.IMachining;
using PRIBEREN.Model;
using System.Linq;
using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor.Fastener
{
    internal class MultipleFastenerImpl : FastenerImpl, IMultiFastener
    {
        /// <summary>
        /// This list backs Instances, and _Instances_ro wraps this same list, so later additions
        /// and removals show through it.
        /// </summary>
        readonly List<IInstance> _Instances = new List<IInstance>();

        /// <summary>
        /// Creates a fresh assembly occurrence inside the element's occurrence. The child objects
        /// built in the loop are not kept in any variable here.
        /// </summary>
        internal MultipleFastenerImpl(MultipleFastenerDefinition definition, ElementImpl element)
            : base(definition, new InvAssemblyOccurence(ElementComponentType.Fastener,
                element.InvOccurence.Definition, element.InvOccurence), element)
        {
            this.UpdateDisplayName();
            // Inventor's inseparable BOM structure makes the fastener assembly appear as one unit
            // in the bill of materials.
            this.InvOccurence.NativeDefinition.BOMStructure = global::Inventor.BOMStructureEnum.kInseparableBOMStructure;
            foreach (var d in this.Definition.Parts)
            {
                new SingleFastenerImpl(d, element, this);
            }
        }

        /// <summary>
        /// Copies another multiple fastener. Each of its children is wrapped again with its
        /// existing part occurrence, and IsBodyGenerated is set so UpdateBody does not rebuild the
        /// geometry.
        /// </summary>
        internal MultipleFastenerImpl(MultipleFastenerImpl baseFastener, ElementImpl element) 
            : base(baseFastener.Definition, new InvAssemblyOccurence(baseFastener.InvOccurence.Definition), element)
        {
            this.UpdateDisplayName();
            IsBodyGenerated = true;
            // Cast throws if any child of the source is not a SingleFastenerImpl.
            foreach (var d in baseFastener.Instances.Cast<SingleFastenerImpl>())
            {
                var s = new SingleFastenerImpl((FastenerDefinition)d.Definition, d.InvOccurence, this);
            }
        }

        internal MultipleFastenerImpl(MultipleFastenerDefinition definition, InvAssemblyOccurence occurence, InstanceImpl parent) 
            : base(definition, occurence, parent as IGroup)
        {
            _Instances = new List<IInstance>( );
            this.IsBodyGenerated = true;

            // Children are attached only when the part count equals the native occurrence count.
            // Otherwise the fastener starts with no children.
            if (definition?.Parts?.Count == occurence?.NativeDefinition?.Occurrences.Count)
            {
                for (int i = 0; i < definition.Parts.Count; i++)
                {
                   
                    // Inventor collections start at 1, so part i maps to Occurrences[i+1]. For
                    // example, part 0 maps to occurrence 1.
                    var Single = new SingleFastenerImpl(definition.Parts[i], new InvPartOccurence(occurence.NativeDefinition.Occurrences[i+1]), this);
                }
            }

        }

        InvAssemblyOccurence InvOccurence => base.InvOccurence as InvAssemblyOccurence;

        public new MultipleFastenerDefinition Definition
        {
            get => base.Definition as MultipleFastenerDefinition;
            set
            {
                // Assigning the same definition again does not rebuild the children.
                if (Definition != value)
                {
                    base.Definition = value;

                    // The old children are removed from the model before the list is cleared and
                    // new children are built from the new parts.
                    foreach (InstanceImpl instance in Instances.Cast<InstanceImpl>())
                    {
                        ComponentHelper.RemoveInstance(instance);
                    }
                    _Instances.Clear();

                    foreach (var d in this.Definition.Parts)
                    {
                        new SingleFastenerImpl(d, Parent as ElementImpl, this);
                    }
                }
            }
        }

        public override string CreateDisplayName()
        {
            return base.CreateDisplayName();
        }

        public override void UpdateBody()
        {
            // The counter starts at -1 and is incremented first in each pass, so it indexes
            // Definition.Parts in step with Instances.
            int i = -1;
            if (IsBodyGenerated)
                return;

            foreach (FastenerImpl _single in Instances.Cast<FastenerImpl>())
            {
                i++;
                _single.UpdateBody();
                // The offset for the i-th part is computed from that child's first surface body,
                // because Inventor's SurfaceBodies collection starts at 1.
                var t = SolidFactory.GetOffsetInMultipart(Definition.Parts[i], i, _single.InvOccurence.NativeDefinition.SurfaceBodies[1]);

                // The first child keeps its transformation, and only the later children are moved
                // by their offset.
                if (i > 0)
                {
                    _single.InvOccurence.NativeObj.Transformation = GeometryFactory.Create(t);

                }
            }

            base.UpdateBody();
        }

        public void UseDefinitionOf(IMultiFastener other)
        {
            base.UseDefinitionOf(other as InstanceImpl);
       
            // Assigns base.Definition directly, which bypasses this class's setter, so the
            // existing children are neither removed nor rebuilt.
            base.Definition = other.Definition;
          
            UpdateDisplayName();
            IsBodyGenerated = true;
        }

        public override void UpdateMachinings()
        {
            return;
        }

        public void Add(IInstance instance)
        {
            if (instance is InstanceImpl d)
            {
                // The instance gets its native occurrence inside this fastener's assembly before
                // it is recorded. Any other implementation is rejected.
                d.GenerateNativeOccurence(InvOccurence.NativeDefinition, false);
                _Instances.Add(instance);
            }
            else
            {
                throw new Exception("Unknown instance implementation");
            }

        }

        public void Remove(IInstance instance)
        {
            // The instance is removed from the model first and then dropped from the list.
            ComponentHelper.RemoveInstance(instance);
            _Instances.Remove(instance);
        }

        public ReadOnlyCollection<IInstance> Instances
        {
            get
            {
                // Created on first access and reused after that.
                if (_Instances_ro == null)
                {
                    _Instances_ro = new ReadOnlyCollection<IInstance>(_Instances);
                }
                return _Instances_ro;
            }
        }

        ReadOnlyCollection<IInstance> _Instances_ro;
    }
}
