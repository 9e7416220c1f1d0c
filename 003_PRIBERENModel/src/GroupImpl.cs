/*
 * Base for group instances whose children are read lazily: platform children are queued in an
 * InvInstanceCollection and turned into instance references on first access. Adding, removing and
 * clearing keep that collection and the platform group object in step.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
	public abstract class GroupImpl : InstanceImpl, IGroup
	{
		private readonly InvInstanceCollection _InvInstanceCollection;

		protected GroupImpl(IInstanceDefinition definition)
			: base(definition)
		{
			_InvInstanceCollection = new InvInstanceCollection(this);
		}

		public override void ConnectPlatformObject(bool initialize)
		{
			// Children are queued on every connect, for new and read-back objects alike, and built
			// on the next GetInstances.
			_InvInstanceCollection.InitPlatformObjects(PlatformObject.Children);
		}

		public virtual void Clear()
		{
			_InvInstanceCollection.Clear();
			PlatformObject.Clear();
		}

		public IReadOnlyCollection<IInstanceRef> GetInstances()
		{
			return _InvInstanceCollection.GetInitializedCollection();
		}

		public int GetFreePartIndex()
		{
			// Finds the smallest positive index no child uses; with children 1, 2 and 4 it returns
			// 3.
			var idx = 1;
			var indexes = new HashSet<int>();
			foreach (var child in GetInstances())
			{
				indexes.Add(child.PositionNumber.Index);
			}

			while (indexes.Contains(idx))
			{
				++idx;
			}

			return idx;
		}

		public virtual void Add(IInstanceRef instanceRef)
		{
			_InvInstanceCollection.Add(instanceRef);
			(instanceRef as InstanceRefImpl)!.Parent = this;
			// Only a child that already has a platform object is inserted into the platform group.
			if (instanceRef.PlatformObject != null)
			{
				instanceRef.Insert();
			}
		}

		public virtual void Remove(IInstanceRef instance)
		{
			// The child leaves the platform first, then the collection.
			instance.Remove();
			_InvInstanceCollection.Remove(instance);
		}

		public virtual IInstanceRef CreateChildInstance(IPlatformObject platformObject)
		{
			return InstanceHelper.PlatformFactory.InitializeObject(platformObject, this);
		}

		public new IPlatformGroupObject PlatformObject => base.PlatformObject as IPlatformGroupObject;

		public abstract void CompleteCreating();
	}
}
