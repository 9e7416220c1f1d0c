/*
 * Identifies a framework geometry state by three parts: a database version id, a parameters state
 * id and the occurrence transformation. It is built from a framework platform object or from
 * defaults, saved into and read from generic object data, and compared by value, so two ids match
 * only when all three parts are equal.
 */
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
	/// <summary>
	/// ID of framework geometry (record)
	/// </summary>
	public class FrameworkGeometryID
	{
		/// <summary> Data base version ID.</summary>
		public string DataBaseVersionId { get; } = null!;

		/// <summary>Parameters state ID.</summary>
		public ParamsStateID ParametersStateId { get; } = null!;

		/// <summary>Occurence transformation matrix.</summary>
		public Matrix3D OccurenceTransformation { get; }

		/// <summary>
		/// Property keys in the object data; the parameters state is stored by ParamsStateID
		/// itself.
		/// </summary>
		const string PN_OccurenceTransformation = "OccurenceTransformation";
		const string PN_DataBaseVersionId = "DataBaseVersionId";

		public static FrameworkGeometryID Read(IGenData objectData)
		{
			// Missing values fall back to an empty version id and the identity matrix, the same
			// defaults as the parameterless constructor.
			var dataBaseVersionId = objectData.Get(PN_DataBaseVersionId, string.Empty);
			var parametersStateId = ParamsStateID.Get(objectData);
			var occurenceTransformation = objectData.Get(PN_OccurenceTransformation, Matrix3D.Identity);

			return new FrameworkGeometryID(dataBaseVersionId, parametersStateId, occurenceTransformation);
		}

		/// <summary>Initializes new ID of framework geometry.</summary>
		/// <param name="frameworkPlatformObject">Geometric framework object.</param>
		public FrameworkGeometryID(IFrameworkPlatformPartObject frameworkPlatformObject = null)
		{
			// Without a platform object the id holds an empty version id, the identity
			// transformation and no parameters state.
			if (frameworkPlatformObject == null)
			{
				DataBaseVersionId = string.Empty;
				OccurenceTransformation = Matrix3D.Identity;
				ParametersStateId = null!;
			}
			else
			{
				DataBaseVersionId = frameworkPlatformObject.GeometryId;
				OccurenceTransformation = frameworkPlatformObject.Transformation;
				ParametersStateId = frameworkPlatformObject.ParametersStateId;
			}
		}

		private FrameworkGeometryID(string dataBaseVersionId, ParamsStateID parametersStateId, Matrix3D occurenceTransformation)
		{
			DataBaseVersionId = dataBaseVersionId;
			ParametersStateId = parametersStateId;
			OccurenceTransformation = occurenceTransformation;
		}

		public void Save(IGenData objectData)
		{
			// A missing parameters state clears any stored one, so an earlier state is not read
			// back later.
			if (ParametersStateId == null)
			{
				ParamsStateID.Clear(objectData);
			}
			else
			{
				ParametersStateId.Save(objectData);
			}

			objectData.Set(PN_OccurenceTransformation, OccurenceTransformation);
			objectData.Set(PN_DataBaseVersionId, DataBaseVersionId);
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}

			if (other == this)
			{
				return true;
			}

			var origID = other as FrameworkGeometryID;
			if ((object)origID == null)
			{
				return false;
			}

			// All three parts must be equal; the parameters state and the transformation are
			// compared with their own == operators.
			return origID.ParametersStateId == ParametersStateId && origID.DataBaseVersionId == DataBaseVersionId && origID.OccurenceTransformation == OccurenceTransformation;
		}

		public override int GetHashCode()
		{
			// Only the version id feeds the hash; equal ids always share it, so the hash stays
			// consistent with Equals.
			return DataBaseVersionId?.GetHashCode() ?? 0;
		}

		public static bool operator ==(FrameworkGeometryID first, FrameworkGeometryID second)
		{
			// Null on the left equals only null; otherwise Equals decides.
			if ((object)first == null)
			{
				return (object)second == null;
			}

			return first.Equals(second);
		}

		public static bool operator !=(FrameworkGeometryID first, FrameworkGeometryID second)
		{
			if ((object)first == null)
			{
				return (object)second != null;
			}

			return !first.Equals(second);
		}
	}
}
