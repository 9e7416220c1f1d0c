/*
 * Defines the layered contract for objects mirrored in the host platform. IPlatformEntity exposes
 * the native object. IPlatformObject adds component type, data, transformation, naming,
 * representation and component lookup by id. IPlatformGroupObject adds children and owner lookup.
 * IPlatformObjectProperty<T> is a typed value with an Exists flag and Clear.
 */
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IPlatformEntity
	{
		object NativeObject { get; }
	}

	public interface IPlatformGroupObject : IPlatformObject
	{
		/// <summary>
		/// Children is read-only; RegisterChild is the declared way to add one and reports its
		/// outcome as a bool.
		/// </summary>
		IReadOnlyCollection<IPlatformObject> Children { get; }
		bool RegisterChild(IPlatformObject child);
		bool IsChild(IPlatformObject platformObject);
		IPlatformObject GetOwnerObject(IPlatformObject platformObj);
		bool IsDefinitionDisplayNameFree(string baseName);

		void Clear();
	}

	public interface IPlatformObjectProperty<T>
	{
		T Value { get; set; }
		void Clear();
		bool Exists { get; }
	}

	public interface IPlatformObject : IPlatformEntity
	{
		ElementComponentType ComponentType { get; }

		IGenData ObjectData { get; }
		IGenData DefinitionData { get; }
		void UpgradeOpen();
		void PersistComponentType();

		// fix platform object in GUI so that it cannot be moved by graphical input
		void Fix();

		// remove fix constraint from GUI platform item
		void Unfix();

		Matrix3D Transformation { get; set; }
		object PlatformApplication { get; }
		/// <summary>
		/// ModelObject, Description and Comments are set-only, so nothing in this interface reads
		/// them back.
		/// </summary>
		IInstanceRef ModelObject { set; }
		bool HasBody { get; }
		bool Empty { get; }
		string DefinitionDisplayName { get; }
		string DisplayName { get; }
		string Description { set; }
		string Comments { set; }
		void SetNextFreeName(string preferedName, bool fistNameWithIndex);
		void SetRepresentation(RepresentationKind kind);
		bool IsBomFantom { get; set; }

		/// <summary>
		/// Replace platform platform object boundaries with actual geometry of all its children
		/// </summary>
		bool GenerateNativeObject(Matrix3D matrix, object ownerDefinition = null);

		void SetDefinitionPartNumber(string value);
		/// <summary>
		/// These generic members accept only reference types; GetComponentsById returns a
		/// collection where GetComponentById returns a single item.
		/// </summary>
		void SetComponentId<T>(T Object, PlatformObjectID ID) where T : class;
		T GetComponentById<T>(PlatformObjectID id) where T : class;
		ICollection<T> GetComponentsById<T>(PlatformObjectID id) where T : class;
		void FastCopyFrom(IPlatformObject other);
		IPlatformObjectStringProperty InitPropStr(string name);
		bool IsImperial { get; }
		string DefinitionHash { get; set; }
		void DeleteNativeObject();
		void Release();
		IPlatformObject CreateReferencedCopy();
	}
}
