/*
 * Model objects for single and multiple fasteners, each tied to a platform object. FastenerImpl
 * builds the display name and tag from the fastener definition and passes the item number to the
 * platform object on an initializing connection. MultipleFastenerImpl keeps child instance
 * references built from its definition's parts and matches them to the children of its platform
 * group. On UpdateBody it refreshes the child bodies, places every child after the first at its
 * part offset and inserts itself. SingleFastenerImpl regenerates its body only when none is
 * present or its definition has been replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model.Fastener
{
    public abstract class FastenerImpl : InstanceUnique, IFastener
    {
        /// <summary>
        /// Called from the constructor and after a definition is taken over, so the tag follows the
        /// display name.
        /// </summary>
        protected void UpdateTag()
        {
            Tag = new Tag(CreateDisplayName());
        }

        protected FastenerImpl(Definitions.FastenerDefinition definition, IGroup parent) : base(definition, parent)
        {
            UpdateTag();
        }

        public abstract bool IsBodyValid { get; }

        public PlatformObjects.IFastenerPlatformObject PlatformObject => base.PlatformObject as PlatformObjects.IFastenerPlatformObject;

        /// <summary>
        /// The item number is pushed only on an initializing connection, after the base class has
        /// attached the platform object.
        /// </summary>
        public override void ConnectPlatformObject(bool initialize)
        {
            base.ConnectPlatformObject(initialize);
            if (initialize)
            {
                RefreshItemNumber();
            }
        }

        public override bool FirstNameWithIndex => true;

        public Definitions.FastenerDefinition Definition 
        {
            get => base.Definition as Definitions.FastenerDefinition;
            set
            {
                if (value.Family.GetType() != value.Family.GetType())
                {
                    throw new Exception("Wrong definition type");
                }
                base.Definition = value;
            }
        }

        public override void UpdateBody()
        {
            Definition.Write(DefinitionGenData);
        }

        public override string CalculateDefinitionHash()
        {
            return "";
        }

        /// <summary>
        /// The name is assembled in order from the prefix (or the norm text when the prefix is
        /// empty), the nominal dimension, the length, the variant display name and the material.
        /// Example: prefix "S", nominal dimension "4", a metric length of 30 and no variant give "S
        /// 4x30mm " followed by the material display name.
        /// </summary>
        public override string CreateDisplayName()
        {
            if (Definition?.Family == null )
            {
                // Without a family the platform object's component type is used, so this path
                // needs a connected platform object.
                return PlatformObject.ComponentType.DisplayString();
            }

            string str = Definition.Family.Prefix;
            if (string.IsNullOrEmpty(str))
            {
                str = Definition.Family.NormText;
            }

            if (!string.IsNullOrEmpty(Definition.NomDimension))
            {
                str += " " + Definition.NomDimension;
            }

            // A null length or the Null millimetre value adds no length part. Inch families use
            // the inch-formatted value instead of the value plus "mm".
            if (Definition.Length != null && Definition.Length!= Data.Units.Millimeter.Null)
            {
                if (Definition.Family.IsInch)
                {
                    str += "x" + Definition.Length.ToInch().FormattedValue();
                }
                else
                {
                    str += "x" + Definition.Length.Value.ToString() + "mm";
                }
            }

            if (!string.IsNullOrEmpty(Definition.Variant))
            {
                string variantDisplayName = NormPartsLibrary.GetVariantDisplayName(Definition.Family.Stack, Definition.Variant);
                str += " " + variantDisplayName;
            }

            str += " " + Definition.Material.DisplayName;
            return str;
        }

        public override string CreateDescription()
        {
            return Definition?.Family?.NormText ?? string.Empty;
        }

        public void RefreshItemNumber()
        {
            if (PlatformObject!=null)
            {
                PlatformObject.SetDefinitionItemNumber(Definition.ItemNumber);
            }
        }
    }

    class MultipleFastenerImpl : FastenerImpl, IMultiFastener
    {
        /// <summary>
        /// Read-only wrapper over _Instances that GetInstances returns; as a view, it reflects
        /// later Add, Remove and Clear calls.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<IInstanceRef> _Instances_ro;
        private readonly List<IInstanceRef> _Instances = new List<IInstanceRef>();

        internal MultipleFastenerImpl(Definitions.MultipleFastenerDefinition definition, IElement element) : base(definition, element)
        {
            _Instances_ro = new System.Collections.ObjectModel.ReadOnlyCollection<IInstanceRef>(_Instances);
            foreach (Definitions.SingleFastenerDefinition part in Definition.Parts)
            {
                ModelFactory.Create(part, this);
            }
        }

        protected  override bool IsTagable => true;

        /// <summary>
        /// On a non-initializing connection, existing platform children are matched to the
        /// instances, but no new ones are generated.
        /// </summary>
        public override void ConnectPlatformObject(bool initialize)
        {
            base.ConnectPlatformObject(initialize);

            if (!initialize)
            {
                InitChildren(false);
            }
        }

        /// <summary>
        /// Pairs instances with platform children by position, and index counts every instance, so
        /// the nth instance can only take the nth child. Example: three instances with the first
        /// connected, and two platform children. The second instance is initialized from child 1.
        /// The third has no child and is generated, registered and given IsBomFantom only when
        /// create is true. Every instance must be an ISingleFastener, or Cast throws.
        /// </summary>
        private void InitChildren(bool create)
        {
            var singleFasteners = _Instances.Cast<ISingleFastener>();
            // Returns early when every child is connected, so the platform children are not read;
            // an empty instance list also returns here.
            if (singleFasteners.All(x => x.PlatformObject != null))
            {
                return;
            }

            var children = PlatformObject.Children.ToList();
            int index = 0;
            foreach (var singleFastener in singleFasteners)
            {
                if (singleFastener.PlatformObject == null)
                {
                    var child = children.ElementAtOrDefault(index);
                    if (child == null && create)
                    {
                        PlatformObject.RegisterChild(singleFastener.Generate());
                        singleFastener.PlatformObject.IsBomFantom = true;
                    } 
                    else if (child != null)
                    {
                        singleFastener.InitializeFrom(child);
                    }
                }
                index++;
            }
        }

        public override bool Insert()
        {
            if (base.Insert())
            {
                PlatformObject.Unfix();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for a fastener without children, since All is true on an empty sequence.
        /// </summary>
        public override bool IsBodyValid => _Instances.Cast<ISingleFastener>().All(x => x.IsBodyValid);
       
        public IElement Parent => base.Parent as IElement;

        /// <summary>
        /// When the definition changes, all child instances are removed and rebuilt from the new
        /// parts; setting the same definition keeps them.
        /// </summary>
        public new Definitions.MultipleFastenerDefinition Definition
        {
            get => base.Definition as Definitions.MultipleFastenerDefinition;
            set
            {
                if (Definition != value)
                {
                    base.Definition = value;

                    foreach (var instance in GetInstances())
                    {
                        instance.Remove();
                    }
                   _Instances.Clear();

                    foreach (Definitions.SingleFastenerDefinition part in Definition.Parts)
                    {
                        ModelFactory.Create(part, this);
                    }
                }
            }
        } 

        public override string CreateDisplayName()
        {
            return base.CreateDisplayName();
        }

        /// <summary>
        /// Children are connected or generated first, and nothing more happens if all of them then
        /// have valid bodies. Otherwise each child body is updated. Because index starts at -1,
        /// child 0 keeps its transformation while child n takes the offset of Definition.Parts[n].
        /// This needs the instances in part order and at least as many parts as instances. The
        /// definition is written and the group inserted last.
        /// </summary>
        public override void UpdateBody()
        {
            InitChildren(true);

            if (IsBodyValid)
            {
                return;
            }

            int index = -1;
            foreach (IInstanceRef instance in GetInstances())
            {
                index++;
                instance.Source.UpdateBody();
                if (index > 0)
                {
                    instance.Transformation = Definitions.MultipleFastenerDefinition.GetOffsetInMultipart(Definition.Parts[index]);
                }
            }
            base.UpdateBody();
            Insert();
        }

        /// <summary>
        /// The definition is set through FastenerImpl's setter, not this class's own, so the
        /// existing children stay with the copied platform content instead of being removed and
        /// rebuilt.
        /// </summary>
        public void UseDefinitionOf(IMultiFastener other)
        {
            PlatformObject.FastCopyFrom(other.PlatformObject);
            InitTagProperty();
            base.Definition = other.Definition;
            UpdateDisplayName();
            UpdateTag();
        }

        public override void UpdateMachinings()
        {
            // no machining parts
        }

        /// <summary>
        /// The instance must be an InstanceRefImpl; its parent is set to this fastener before it is
        /// listed.
        /// </summary>
        public void Add(IInstanceRef instance)
        {
            (instance as InstanceRefImpl).Parent = this;
            _Instances.Add(instance);
        }

        public void Remove(IInstanceRef instance)
        {
            instance.Remove();
            _Instances.Remove(instance);
        }

        public IReadOnlyCollection<IInstanceRef> GetInstances()
        {
            return _Instances_ro;
        }

        public PlatformObjects.IPlatformGroupObject  PlatformObject => base.PlatformObject as PlatformObjects.IPlatformGroupObject;

        IGroup IGroupRef.Source => Source as IGroup;

        /// <summary>
        /// Returns the smallest index from 1 upward that no child's position number uses. Example:
        /// used indices 1, 2 and 4 give 3; no children give 1.
        /// </summary>
        public int GetFreePartIndex()
        {
            int index = 1;
            HashSet<int> points = new HashSet<int>();
            foreach (IInstanceRef instance in GetInstances())
            {
                points.Add(instance.PositionNumber.Index);
            }

            while (points.Contains(index))
            {
                index++;
            }

            return index;
        }

        public IInstanceRef CreateChildInstance(PlatformObjects.IPlatformObject platformObject)
        {
            throw new NotSupportedException();
        }

        public void CompleteCreating()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empties the platform group and the list without calling Remove on each instance, unlike
        /// Remove.
        /// </summary>
        public void Clear()
        {
            PlatformObject.Clear();
            _Instances.Clear();
        }

    }

    class SingleFastenerImpl : FastenerImpl, ISingleFastener
    {
        /// <summary>
        /// Set by the Definition setter and cleared by UpdateBody and UseDefinitionOf; it forces
        /// regeneration even when a body exists.
        /// </summary>
        private bool _DefinitionChanged;

        internal SingleFastenerImpl(Definitions.SingleFastenerDefinition definition, IGroup owner) : base(definition, owner)
        {

        }

        public new PlatformObjects.ISingleFastenerPlatformObject PlatformObject => base.PlatformObject as PlatformObjects.ISingleFastenerPlatformObject;

        protected override bool IsTagable => true;

        public override void ConnectPlatformObject(bool initialize)
        {
            base.ConnectPlatformObject(initialize);
        }

        /// <summary>
        /// Inside an IMultiFastener the unfix and hash update are skipped; MultipleFastenerImpl's
        /// Insert unfixes its group instead.
        /// </summary>
        public override bool Insert()
        {
            if (base.Insert())
            {
                if (!(Parent is IMultiFastener))
                {
                    PlatformObject.Unfix();
                    UpdateDefinitionHash();
                }
                UpdateDisplayName();

                return true;
            }
            return false;
        }

        public override bool IsBodyValid => PlatformObject != null && PlatformObject.HasBody; 

        /// <summary>A new definition has its body generated again by the next UpdateBody.</summary>
        public new Definitions.SingleFastenerDefinition Definition 
        {
            get => base.Definition as Definitions.SingleFastenerDefinition;
            set
            {
                base.Definition = value;
                _DefinitionChanged = true;
            }
        }
        IPartDefinition IPart.Definition => base.Definition;

        public void UseDefinitionOf(ISingleFastener other)
        {
            PlatformObject.FastCopyFrom(other.PlatformObject);
            InitTagProperty();
            Definition = other.Definition;
            // the other fastener's body is taken over with its definition
            _DefinitionChanged = false;
            UpdateDisplayName();
            UpdateTag();
        }

        /// <summary>
        /// The flag is cleared, the object inserted and the body generated from the definition;
        /// only then does the base class write the definition data.
        /// </summary>
        public override void UpdateBody()
        {
            if (IsBodyValid && !_DefinitionChanged)
            {
                return;
            }
            _DefinitionChanged = false;
            Insert();

            PlatformObject.GenerateBody(Definition);
            base.UpdateBody();
        }

        public override void UpdateMachinings()
        {
            // no machinings 
        }
    }
}
