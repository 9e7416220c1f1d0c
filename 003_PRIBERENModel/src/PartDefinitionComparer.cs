/*
 * Equality for part definitions by Id. Optionally VersionID must also match. The hash uses only
 * the Id, so it stays consistent whichever mode is chosen.
 */
using System.Collections.Generic;

namespace PRIBEREN.Model
{
    public class PartDefinitionComparer : IEqualityComparer<IPartDefinition>
    {
        private readonly bool _IgnoreVersion;

        public PartDefinitionComparer(bool ignoreVersion)
        {
            _IgnoreVersion = ignoreVersion;
        }

        /// <summary>
        /// Ids are compared with the Id type's != operator. A null argument throws when Id is read.
        /// </summary>
        public bool Equals(IPartDefinition x, IPartDefinition y)
        {
            if (x.Id != y.Id)
                return false;

            if (_IgnoreVersion)
                return true;

            return x.VersionID == y.VersionID;
        }

        public int GetHashCode(IPartDefinition obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
