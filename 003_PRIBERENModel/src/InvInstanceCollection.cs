/*
 * Lazily turns an owner's queued platform objects into child instance references. Objects are
 * queued by InitPlatformObjects and built on the next GetInitializedCollection, which Add, Remove
 * and both clear methods also call first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
	internal class InvInstanceCollection
	{
		private readonly IGroup _Owner;
		private List<IInstanceRef>? _Instances;
		private ReadOnlyCollection<IInstanceRef>? _Instances_ro;
		private readonly List<IPlatformObject> _PlatformObjects = new List<IPlatformObject>();

		internal InvInstanceCollection(IGroup owner)
		{
			_Owner = owner;
		}

		internal void InitPlatformObjects(IEnumerable<IPlatformObject> platformObjects)
		{
			_PlatformObjects.AddRange(platformObjects);
			// Dropping the read-only view makes the next access add the newly queued objects to
			// the existing list.
			_Instances_ro = null;
		}

		internal ReadOnlyCollection<IInstanceRef> GetInitializedCollection()
		{
			// The read-only view wraps the live list, so later Add and Remove calls show through
			// it without a rebuild.
			if (_Instances_ro == null)
			{
				_Instances ??= new List<IInstanceRef>();
				_Instances_ro = new ReadOnlyCollection<IInstanceRef>(_Instances);
				foreach (var platformObject in _PlatformObjects)
				{
					var child = _Owner.CreateChildInstance(platformObject);
					// Null results and children that already have a parent are skipped; the rest
					// get the owner as parent.
					if (child != null && child.Parent == null)
					{
						(child as InstanceRefImpl)!.Parent = _Owner;
						_Instances.Add(child);
					}
				}

				// CompleteCreating runs once per built batch and only when something was queued;
				// clearing the queue keeps a later rebuild from creating the same children twice.
				if (_PlatformObjects.Count > 0)
				{
					_Owner.CompleteCreating();
					_PlatformObjects.Clear();
				}
			}

			return _Instances_ro;
		}

		internal void Add(IInstanceRef instance)
		{
			GetInitializedCollection();
			_Instances.Add(instance);
		}

		internal void Remove(IInstanceRef instance)
		{
			GetInitializedCollection();
			_Instances.Remove(instance);
		}

		internal void ClearInitializeEmpty()
		{
			// Drops unbuilt objects but keeps children already built.
			_PlatformObjects.Clear();
			GetInitializedCollection();
		}

		internal void Clear()
		{
			// Everything is dropped and rebuilt as an empty list.
			_PlatformObjects.Clear();
			_Instances_ro = null;
			_Instances = null;
			GetInitializedCollection();
		}
	}
}
