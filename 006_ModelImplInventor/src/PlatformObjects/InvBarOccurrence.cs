using System;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model.PlatformObjects;
using Inventor;

namespace Model.Impl.Inventor.PlatformObjects
{
    /// <summary>
    /// Implementes IElement for Inventor.
    /// 
    /// It has special "bar" properties.
    /// </summary>
    public class InvBarOccurrence : InvAssemblyOccurrence, IBarPlatformObject
    {
        /// <summary>
        /// Factory method, creating InvOccurrence.
        /// </summary>
        /// <param name="occurrence"></param>
        /// <param name="type">Determins the type of element</param>
        /// <returns>InvOccurrence instance</returns>
        internal static InvBarOccurrence Create(ComponentOccurrence occurrence, ElementComponentType type = ElementComponentType.Unknown)
        {
            // Returns null for an invalid occurrence, or when it is not a bar and type does not
            // force BarElement.
            if (ComponentHelper.IsValid(occurrence))
            {
                if (type == ElementComponentType.BarElement || IsOfType(occurrence))
                {
                    return new InvBarOccurrence(occurrence);
                }
            }
            return null;
        }

        /// <summary>
        /// See factory method
        /// </summary>
        /// <param name="occurence">Inventor's ComponentOccurrence object</param>
        private InvBarOccurrence(ComponentOccurrence occurence)
            : base(ElementComponentType.BarElement, occurence)
        { }

        internal InvBarOccurrence()
            : base(ElementComponentType.BarElement, "")
        { }

        private static bool IsOfType(ComponentOccurrence occurrence)
        {
            return InvOccurenceDefinition.GetComponentType(occurrence.Definition) == ElementComponentType.BarElement;
        }

        private const string PN_BaseLength = "BaseLength";

        /// <summary>
        /// Create referenced copy of this object
        /// </summary>
        /// <returns></returns>
        public override IPlatformObject CreateReferencedCopy()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base length of element, i.e. length of the profile
        /// </summary>
        public Millimeter BaseLength
        {
            get
            {
                var defData = DefinitionData;
                if (defData == null)
                {
                    return Millimeter.Invalid;
                }

                // A missing or non-positive stored length is reported as Millimeter.Invalid, not
                // as zero.
                var length = defData.Get(PN_BaseLength, -1.0);
                return (length > 0) ? new Millimeter(length) : Millimeter.Invalid;
            }

            // The setter calls DefinitionData directly with no null check, unlike the getter.
            set { DefinitionData.Set(PN_BaseLength, value.Value); }
        }

        /// <summary>
        /// Bar Id (unique number inside the project)
        /// </summary>
        public BarID BarId
        {
            get
            {
                return BarID.Get(ObjectData);
            }

            set
            {
                var objectData = ObjectData;
                // Setting null removes the stored id instead of writing an empty value.
                if (value == null)
                {
                    BarID.Clear(objectData);
                }
                else
                {
                    value.Save(objectData);
                }
            }
        }

        /// <summary>
        /// Axis Id
        /// </summary>
        public AxisID AxisId
        {
            get
            {
                return AxisID.Get(ObjectData);
            }

            set
            {
                var objectData = ObjectData;
                if (value == null)
                {
                    AxisID.Clear(objectData);
                }
                else
                {
                    value.Save(objectData);
                }
            }
        }

        private const string PN_DefinitionID = "DefinitionID";

        /// <summary>
        /// DefinitionId
        /// </summary>
        public BarDefinitionID DefinitionId
        {
            // An unset id reads back as Guid.Empty.
            get { return new BarDefinitionID(DefinitionData.Get(PN_DefinitionID, Guid.Empty)); }
            set { DefinitionData.Set(PN_DefinitionID, value.Value); }
        }

        /// <summary>
        /// Inventor shows a bar by the bodies of its parts, so no border object is added.
        /// </summary>
        public void AddBorder()
        {
        }

        private const string PN_DefinitionVersionID = "DefinitionVersionID";

        /// <summary>
        /// DefinitionVersionId
        /// </summary>
        public BarDefinitionVersionID DefinitionVersionId
        {
            get { return new BarDefinitionVersionID(DefinitionData.Get(PN_DefinitionVersionID, Guid.Empty)); }
            set { DefinitionData.Set(PN_DefinitionVersionID, value.Value); }
        }
    }
}
