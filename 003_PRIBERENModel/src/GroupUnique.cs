/*
 * Unique group instance that keeps its children in a lazily built InvInstanceCollection, in the
 * same way as GroupImpl but on top of InstanceUnique. Platform children are queued only when an
 * existing object is read back, and child references are built on the first call that needs the
 * list.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
	/// <summary>Group instance for a model that have no not-unique children
	/// (for add, remove, copy use correspondent operations in Childless...)
	/// </summary>
	public abstract class GroupUnique : InstanceUnique, IGroup
	{
		private readonly InvInstanceCollection _InvInstanceCollection;

		#region Constructors

		protected GroupUnique(IInstanceDefinition definition, IGroup parent)
			: base(definition, parent)
		{
			_InvInstanceCollection = new InvInstanceCollection(this);
		}
		#endregion Constructors

		public override void ConnectPlatformObject(bool initialize)
		{
			base.ConnectPlatformObject(initialize);

			// A newly generated object has no platform children to queue.
			if (_InvInstanceCollection != null && !initialize)
			{
				_InvInstanceCollection.InitPlatformObjects(PlatformObject.Children);
			}
		}

		/// <summary>
		/// Get all charlild objects
		/// </summary>
		public IReadOnlyCollection<IInstanceRef> GetInstances()
		{
			return _InvInstanceCollection.GetInitializedCollection();
		}

		public int GetFreePartIndex()
		{
			// Same search as in GroupImpl: the smallest positive index not held by any child.
			var idx = 1;
			var indexes = new HashSet<int>();
			foreach (var child in GetInstances())
			{
				indexes.Add(child.PositionNumber.Index);
			}

			while (indexes.Contains(idx)) ++idx;

			return idx;
		}

		public virtual void Add(IInstanceRef instance)
		{
			_InvInstanceCollection.Add(instance);
			(instance as InstanceUnique)!.Parent = this;
			if (instance.PlatformObject != null)
			{
				instance.Insert();
			}
		}

		public virtual void Remove(IInstanceRef instance)
		{
			instance.Remove();
			_InvInstanceCollection.Remove(instance);
		}


		public IInstanceRef CreateChildInstance(IPlatformObject platformObject)
		{
			return InstanceHelper.PlatformFactory.InitializeObject(platformObject, this);
		}

		/// <summary>
		/// Drops the built children and any queued platform objects, leaving an empty list that
		/// counts as already built.
		/// </summary>
		protected void ForceChildrenInitializing()
		{
			_InvInstanceCollection.Clear();
		}

		public void Clear()
		{
			// Unlike GroupImpl, the platform group is cleared before the collection.
			PlatformObject.Clear();
			_InvInstanceCollection.Clear();
		}

		public new IPlatformGroupObject PlatformObject => base.PlatformObject as IPlatformGroupObject;

		public abstract void CompleteCreating();
	}
}
