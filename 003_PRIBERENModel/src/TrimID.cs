/*
 * Wraps a trim Guid stored under the key "trimId". Get returns null when the lookup yields
 * Guid.Empty, the default passed for a missing key; only TrimID instances compare equal.
 */
using System;

namespace PRIBEREN.Model
{
	public class TrimID : ObjectID_Ex
	{
		private const string _typeId = "trimId";

		protected override string TypeId()
		{
			return $"{TrimID._typeId}";
		}

		public TrimID(Guid value) : base(value) { }

		public static TrimID Get(IGenData gen)
		{
			var guid = gen.Get(_typeId, Guid.Empty);
			if (guid != Guid.Empty)
				return new TrimID(guid);
			return null;
		}

		public override bool Equals(object other)
		{
			if (!(other is TrimID))
				return false;
			return base.Equals(other);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
