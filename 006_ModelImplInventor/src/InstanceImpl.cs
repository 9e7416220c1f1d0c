/*
 * Base for model instances backed by a native Inventor occurrence wrapped in InvOccurence. The
 * constructor registers the instance with its parent and builds its PartNumber. For an occurrence
 * that had no native object yet, it also writes a unique display name and the part number into the
 * native definition. Names come from CreateDisplayName, are made unique by GetNextFreeName and are
 * applied in UpdateDisplayName. The static UpdateDisplayNames orders renames within a collection
 * so that names already held are freed first. Definition hashes and object IDs are stored as
 * generated data on native objects.
 */
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// IInstance implementation class
    /// </summary>
    public abstract class InstanceImpl : IInstance
    {
        readonly PartNumber _PartNumber;

        // Platform representation currently
        InvOccurence _InvOccurence;

        bool _IsDefinitionOwner;

        private IInstanceDefinition _Definition;

        /// <summary>
        /// Body update self
        /// </summary>
        public abstract void UpdateBody();

        /// <summary>
        /// Machinings update self
        /// </summary>
        public abstract void UpdateMachinings();

        /// <summary>
        /// Calculate the hash of the definition
        /// </summary>
        /// <returns></returns>
        protected abstract string CalculateDefinitionHash();

        internal InstanceImpl(IInstanceDefinition definition, InvOccurence occurence, IGroup parent)
        {
            _InvOccurence = occurence;

            // Captured before Parent.Add, because adding to a GroupImpl generates the native
            // occurrence and would make NativeObj non-null.
            bool isNewOccurence = (_InvOccurence.NativeObj == null);

            Parent = parent;
            if (Parent != null)
            {
                // Runs before _Definition and _PartNumber are assigned, so anything Add triggers
                // on this instance sees them still unset.
                Parent.Add(this);
            }

          
            _Definition = definition;

            //Platform representation currently
            _PartNumber = new PartNumber(this, PartNumberIsCounter);

            // Update platform representation with appropriate values
            if (isNewOccurence && definition != null )
            {
                // Only a freshly generated occurrence with a definition is renamed and given a
                // part number; an occurrence that already had a native object keeps the name and
                // part number stored on it.
                UpdateDisplayName();

                _InvOccurence.Definition.SetPartNumber(_PartNumber);
            }
        }

        /// <summary>
        /// Check properties that need to be updated and update it.
        /// </summary>
        public virtual void Update()
        {
            UpdateBody();
            UpdateMachinings();
        }

        /// <summary>
        /// Parent group
        /// </summary>
        public IGroup Parent
        {
            get;
            internal set;
        }

        public bool IsDefinitionOwner
        {
            get
            {
                return _IsDefinitionOwner;
            }
        }

        // Part number of the instance
        public PartNumber PartNumber
        {
            get
            {
                return _PartNumber;
            }
        }

        public IGenData DefinitionGenData
        {
            get
            {
                return _InvOccurence.Definition.GenData;
            }
        }

        internal IGenData OccGenData(bool createIfNotExists = true)
        {
            // With createIfNotExists false the result can be null, which
            // GetComponentDefinitionHash checks for.
            return InvOccurence.GetGenData(_InvOccurence.NativeObj, createIfNotExists);
        }

        /// <summary>
        /// It defines how the unique name being defined
        /// </summary>
        protected virtual bool FirstNameWithIndex
        {
            get { return false; }
        }

        /// <summary>
        /// It define who will be PartNumber, Definition's PartNumber (True) or Instance's PartNumber (False)
        /// </summary>
        protected virtual bool PartNumberIsCounter
        {
            get
            {
                return true;
            }
        }

        public IInstanceDefinition Definition
        {
            get { return _Definition; }
            internal set
            {
                // Assigning the same definition again does nothing; a different one triggers a
                // rename, since the display name embeds the definition name.
                if (_Definition != value)
                {
                    _Definition = value;
                    UpdateDisplayName();
                }
            }
        }

        /// <summary>
        /// To work with native Inventor occurrence
        /// </summary>
        internal InvOccurence InvOccurence { get { return _InvOccurence; } }

        /// <summary>
        /// Set transformation matrix to the native occurrence object
        /// </summary>
        /// <param name="matrix"></param>
        internal void SetTransformation(global::Inventor.Matrix matrix)
        {
            // The native occurrence must already exist, for example through Parent.Add or
            // GenerateNativeOccurence.
            if (_InvOccurence?.NativeObj == null)
            {
                throw new Exception("No occurence for transformation");
            }
            _InvOccurence.NativeObj.Transformation = matrix;
        }

        internal void GenerateNativeOccurence(global::Inventor.AssemblyComponentDefinition parentDefinition, bool exceptionIfExists = false)
        {
            // A missing native occurrence is created inside parentDefinition; an existing one is
            // kept, and exceptionIfExists only decides whether that case throws.
            if (_InvOccurence.NativeObj == null)
            {
                _InvOccurence.GenerateNativeOccurence(_InvOccurence.NativeDefinition, parentDefinition);
            }
            else
            {
                if (exceptionIfExists)
                {
                    throw new Exception("NativeObj already exists");
                }
            }
        }

        internal void UseDefinitionOf(InstanceImpl instance)
            {
                _InvOccurence.Definition = instance.InvOccurence.Definition;
            }
            
        internal void DeleteNativeOccurence()
        {
            _InvOccurence.DeleteNativeObject();
        }

        /// <summary>
        /// Returns the unique display name (non LCID)
        /// </summary>
        /// <returns></returns>
        public virtual string CreateDisplayName()
        {
            // Example: if DisplayString returns Plate, PartNumber.Value is 3 and Definition.Name
            // is Beam, the result is Plate.3[Beam].
            return _InvOccurence.Definition.ComponentType.DisplayString() + "." + PartNumber.Value + "[" +Definition.Name+ "]" ;
        }

        public virtual string CreateDescription()
        {
            return CreateDisplayName();
        }


        // PartNumber shoud be assigned!
        public string GetDisplayName(bool full)
        {
            // The full name joins each ancestor's short name with underscores, for example
            // Root_Sub_Leaf for an instance two levels below the root; the short name is the
            // native occurrence name, or null while none exists.
            if (full && Parent != null)
            {
                return ((IInstance)Parent).GetDisplayName(true) + "_" + GetDisplayName(false);
            }

            return _InvOccurence.NativeObj?.Name;
        }

        public void UpdateDisplayName()
        {
            var createName = CreateDisplayName();
            if (createName == null)
            {
                return;
            }

            // GetNextFreeName makes createName unique, given this instance's current native object
            // and FirstNameWithIndex.
            string disName = InvOccurence.GetNextFreeName(createName, _InvOccurence.NativeObj, FirstNameWithIndex);

            // Before a native occurrence exists, only the definition's description and part number
            // are updated.
            if (_InvOccurence.NativeObj != null)
            {
                _InvOccurence.NativeObj.Name = disName;
            }

            // With counter part numbers, the description is the unique display name. Otherwise it
            // comes from CreateDescription, and the part number is recomputed and written to the
            // definition as well.
            _InvOccurence.Definition.Description = PartNumberIsCounter ? disName : CreateDescription();

            if (!PartNumberIsCounter)
            {
                PartNumber.UpdateValue(PartNumberIsCounter);
                _InvOccurence.Definition.SetPartNumber(_PartNumber);
            }
        }

        public UpdateProgressEventHandler OnUpdateProgress { get; set; }

        public string  DefinitionHash 
        { 
            get 
            {
                return CalculateDefinitionHash();           
            }
        }

        protected void SaveDefinitionHash()
        {
            var genData = OccGenData();

            // Written to the occurrence's generated data, created if absent, under the key
            // GetComponentDefinitionHash reads.
            genData.Set("ComponentDefinitionHash", CalculateDefinitionHash());
        }

        protected static string GetComponentDefinitionHash(global::Inventor.ComponentOccurrence  occurrence)
        {
            var genData = InvOccurence.GetGenData(occurrence, false);

            if (genData != null)
            {
                var hash = genData.Get<string>("ComponentDefinitionHash", "");
                return hash;
            }
            else
            {
                // An occurrence without generated data yields an empty string, the same as a
                // missing key.
                return "";
            }
        }

        protected object GetObjectFromDefinition(InvObjectID id)
        {
            return InvOccurence.Definition.GetObject(id);
        }

        protected static void SetObjectID(global::Inventor.WorkPlane Object, InvObjectID ID)
        {
            // Each overload stores the ID's Name and Value pair on the object's generated data,
            // creating that data if needed.
            Object.GetGenData(true).Set(ID.Name, ID.Value);
        }

        protected static void SetObjectID(global::Inventor.ExtrudeFeature Object, InvObjectID ID)
        {
            Object.GetGenData(true).Set(ID.Name, ID.Value);
        }

        protected static void SetObjectID(global::Inventor.PlanarSketch Object, InvObjectID ID)
        {
            Object.GetGenData(true).Set(ID.Name, ID.Value);
        }

        /// <summary>
        /// Set correct display names to ALL collection's instances
        /// </summary>
        /// <param name="instances"></param>
        internal static void UpdateDisplayNames(IReadOnlyCollection<IInstance> instances)
        {
            // Keys are the current short names; ToDictionary throws on a duplicate or null key, so
            // every instance must already have a distinct native name.
            var instDic = instances.ToDictionary(s => s.GetDisplayName(false));
            System.Collections.Generic.Stack<IInstance> altered = new System.Collections.Generic.Stack<IInstance>();
            foreach (var instance in instances)
            {
                if (!altered.Contains(instance))
                {
                    string displayName = (instance as InstanceImpl).CreateDisplayName();
                    string currentName = instance.GetDisplayName(false);

                    if (currentName != displayName)
                    {
                        // The target name is free, so the instance is renamed at once and its old
                        // name is removed from the lookup.
                        if (!instDic.ContainsKey(displayName))
                        {
                            instance.UpdateDisplayName();
                            instDic.Remove(currentName);
                        }
                        else
                        {
                            IInstance otherInstance;
                            // The target is held by another instance, so the chain of holders is
                            // followed: this instance is stacked, then the holder of its target,
                            // then the holder of that one's target. The walk ends at a free name,
                            // or at a holder that is already stacked, which is renamed at once to
                            // break the cycle. Example: A holds n2 and wants n1, and B holds n1
                            // and wants the free n3; the stack ends as A, B.
                            altered.Push(instance);

                            while (instDic.ContainsKey(displayName))
                            {
                                otherInstance = instDic[displayName];
                                if (altered.Contains(otherInstance))
                                {
                                    otherInstance.UpdateDisplayName();
                                    break;
                                }
                                else
                                {
                                    altered.Push(otherInstance);
                                    displayName = (otherInstance as InstanceImpl).CreateDisplayName();
                                }
                            }
                        }
                    }
                }
            }

            // Popping renames the last holder found first, so each name is released before the
            // instance waiting for it is renamed. In the example, B moves to n3 and then A takes
            // n1.
            while(altered.Count > 0)
            {
                var instance = altered.Pop();
                instance.UpdateDisplayName();
            }
        }
    }
}
