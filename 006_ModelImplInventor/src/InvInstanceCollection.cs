/*
 * Holds a group's child instances and builds them lazily from the native occurrences captured at
 * construction, the first time any member is used.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// call Initialize when we need to have the abilities to work with instances
    /// </summary>
    internal class InvInstanceCollection
    {
        List<global::Inventor.ComponentOccurrence> _PlatformOccurrences;

        List<IInstance> _Instances;
        ReadOnlyCollection<IInstance> _Instances_ro;

        private readonly GroupImpl _Owner;

        internal InvInstanceCollection(GroupImpl owner, List<global::Inventor.ComponentOccurrence> occurrences)
        {
            _Owner = owner;
            _PlatformOccurrences = occurrences;
        }

        void Initialize()
        {
            if (_Instances_ro == null)
            {
                _Instances = new List<IInstance>();
                // _Instances_ro is assigned before the loop, so an Add made while children are
                // being created finds the collection initialized and appends to it rather than
                // starting again.
                _Instances_ro = new ReadOnlyCollection<IInstance>(_Instances);

                if (_PlatformOccurrences != null)
                {
                    foreach (var occurrence in _PlatformOccurrences)
                    {
                        _Owner.CreateChildInstance(occurrence);
                    }

                    _Owner.CompleteCreating();

                    // Dropping the occurrence list ensures the children are created only once per
                    // collection.
                    _PlatformOccurrences = null;
                }
            }
        }

        internal void Add(IInstance instance)
        {
            Initialize();
            _Instances.Add(instance);
        }

        internal void Remove(IInstance instance)
        {
            Initialize();
            _Instances.Remove(instance);
        }

        internal void Clear()
        {
            // Clearing the pending occurrences first means Initialize creates no children, so the
            // collection ends empty whether or not it had been initialized.
            _PlatformOccurrences?.Clear();
            _PlatformOccurrences = null;

            Initialize();
            _Instances.Clear();
        }

        public ReadOnlyCollection<IInstance> Instances
        {
            get
            {
                Initialize();
                return _Instances_ro;
            }
        }

    }

}
