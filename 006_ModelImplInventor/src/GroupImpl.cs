/*
 * Represents a group instance whose children are the occurrences of its native assembly
 * definition, built lazily through an InvInstanceCollection. Derived classes turn each native
 * occurrence into a child instance in CreateChildInstance and finish in CompleteCreating. Adding a
 * child first generates its native occurrence inside this assembly and then records it. Removing
 * one deletes it through ComponentHelper and then drops it from the list.
 */
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Model.Impl.Inventor
{
    public abstract class GroupImpl : InstanceImpl, IGroup
    {        
        readonly InvInstanceCollection _InvInstanceCollection;

        internal abstract IInstance CreateChildInstance(global::Inventor.ComponentOccurrence occurrence);

        internal abstract void CompleteCreating();

        protected GroupImpl(IInstanceDefinition definition, InvOccurence occurence, IGroup parent)
            : base(definition, occurence, parent)
        {
            // The occurrence list is captured now, but children are created only on first use of
            // the collection; when Occurrences is null the list stays null and no children are
            // created.
            _InvInstanceCollection = new InvInstanceCollection(this, InvOccurence.NativeDefinition.Occurrences?.Cast<global::Inventor.ComponentOccurrence>().ToList());
        }

        internal new InvAssemblyOccurence InvOccurence { get { return base.InvOccurence as InvAssemblyOccurence; } }

        protected void ForceChildrenInitializing()
        {
            // Discards pending native occurrences and leaves the group with an empty child list.
            _InvInstanceCollection.Clear();
        }

        public void Add(IInstance instance)
        {
            if (instance is InstanceImpl inst)
            {
                inst.GenerateNativeOccurence(InvOccurence.NativeDefinition);
                _InvInstanceCollection.Add(instance);
            }
            else
            {
                throw new Exception("Unknown instance implementation");
            }
        }

        public virtual void Remove(IInstance instance)
        {
            ComponentHelper.RemoveInstance(instance);
            _InvInstanceCollection.Remove(instance);
        }

        public ReadOnlyCollection<IInstance> Instances { get { return _InvInstanceCollection.Instances; } }
    }
}
