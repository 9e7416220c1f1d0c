/*
 * Wraps a fastener that sits in a composite element. It reads a FastenerDefinition from the
 * generator data stored on an Inventor occurrence and keeps it as the model instance's definition.
 * Display names and descriptions are built from the definition's family, size, length, variant and
 * material. UpdateBody creates no CAD geometry: it only marks the body as generated and writes the
 * definition back into the generator data. Assigning a new definition clears that mark again.
 */
using System;
using System.Collections.Generic;
using Inventor;
using Platform.BarPointsMaintenant;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Parts;
using PRIBEREN.Model.Orders;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Data;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model.NormParts;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.RandomVars;
using PRIBEREN.Model.Packets;
using PRIBEREN.Model.Enums;
using PRIBEREN.Extension;
using PRIBEREN.Model.Painting;
using PRIBEREN.Model.Routes;
using PRIBEREN.Model.Routes.Material;
using PRIBEREN.Model.Parts.Elements;
using PRIBEREN.NetMath;
using PRIBEREN.Model.FastenerConnectors;
using PRIBEREN.Model.Data.Items;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.PanelTree;
using Platform.Model;
using Model.Impl.Inventor.Assemblies;
using Model.Impl.Inventor.FastenerConnections;
using Model.Impl.Inventor.Parts;

namespace Model.Impl.Inventor.Fastener
{
    // Обертка крепежа для работы с моделью

    /// <summary>
    /// Крепеж в составных элементах. Свинчивается в заводских условиях. 3D CAD компонента не генерируется
    /// </summary>
    abstract class FastenerImpl : InstanceImpl, IFastener
	{
		/// <summary>
		/// Returns null when no generator data is obtained for the occurrence's definition;
		/// otherwise the definition is parsed from that data by FastenerDefinition.Read.
		/// </summary>
		internal static FastenerDefinition ReadDefinition(ComponentOccurrence occurence)
		{
			var gd = AttributeHelper.GetGenData(occurence?.Definition, true);
			if (gd == null)
			{
				return null;
			}
			return FastenerDefinition.Read(gd);
		}
		protected FastenerImpl(FastenerDefinition definition, InvOccurence occurence, IGroup parent) : base(definition, occurence, parent)
		{
            // Records the definition hash first, then sets the native occurrence to not grounded.
            SaveDefinitionHash();
            InvOccurence.NativeObj.Grounded = false;
        }
		public bool IsBodyGenerated
		{
			get;
			protected set;
		}

		protected override bool FirstNameWithIndex
		{
			get
			{
				return true;
			}
		}

		protected override bool PartNumberIsCounter
		{
			get
			{
				return false;
			}
		}

		public FastenerDefinition Definition
		{
			get
			{
				return base.Definition as FastenerDefinition;
			}
			set
			{
				if (value.Family.GetType() != value.Family.GetType())
				{
					throw new Exception("Wrong definition type");
				}
				base.Definition = value;
				// A new definition makes the existing body stale until UpdateBody runs again.
				IsBodyGenerated = false;
				return;
			}
		}

		/// <summary>
		/// Обновить (сгенерировать) тело детали
		/// </summary>
		public override void UpdateBody()
		{
			IsBodyGenerated = true;
			Definition.Write(DefinitionGenData);
		}

		protected override string CalculateDefinitionHash()
		{
			return "";
		}

		/// <summary>
		/// Builds the name from parts in a fixed order: the family prefix, or the norm text when
		/// the prefix is empty; then a space and the nominal dimension if set; then 'x' and the
		/// length if it is set and not Millimeter.Null; then a space and the variant's library
		/// display name; and last a space and the material name. Without a family, the component
		/// type's display string is used instead.
		/// </summary>
		public override string CreateDisplayName()
		{
			if (Definition?.Family == null)
			{
				return InvOccurence.Definition.ComponentType.DisplayString();
			}
			string fristPart = Definition.Family.Prefix;
			if (string.IsNullOrEmpty(fristPart))
			{
				fristPart = Definition.Family.NormText;
			}
			if (!string.IsNullOrEmpty(Definition.NomDimension))
			{
				fristPart += " " + Definition.NomDimension;
			}
			if (Definition.Length != null && Definition.Length != Millimeter.Null)
			{
				if (Definition.Family.IsInch)
				{
					fristPart += $"x{Definition.Length.ToInch().FormattedValue()}";
				}
				else
				{
					fristPart += $"x{Definition.Length.ToString()}";
				}
			}
			if (!string.IsNullOrEmpty(Definition.Variant))
			{
				string v = NormPartsLibrary.GetVariantDisplayName(Definition.Family.Stack, Definition.Variant);
				fristPart += $" {v}";
			}
			fristPart += $" {Definition.Material.DisplayName}";
			return fristPart;
		}

		/// <summary>
		/// Returns an empty string when the definition or its family is missing.
		/// </summary>
		public override string CreateDescription()
		{
			return Definition?.Family?.NormText ?? string.Empty;
		}
	}
}
