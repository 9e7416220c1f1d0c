/*
 * Pairs a profile variant's internal name with its display name. Undefined uses Texts.Different
 * for both, and only this assembly can create other instances.
 */
namespace PRIBEREN.Model.NormParts
{
    public class NormProfileVariant
    {
        internal NormProfileVariant(string internalName, string displayName)
        {
            this.InternalName = internalName;
            this.DisplayName = displayName;
        }

        public static NormProfileVariant Undefined { get; } = new NormProfileVariant(Texts.Different, Texts.Different);

        public string InternalName { get; }
        public string DisplayName { get; }
    }
}
