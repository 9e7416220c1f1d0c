/*
 * Represents one part slot of a bar definition as a list of selectable part definitions, each
 * paired with a display name. The occurrence's own part definition comes first, followed by its
 * variants. The selected definition is exposed for binding, and every change is reported to the
 * owning selector. A null selection adds a placeholder entry with the shared "different" text, and
 * picking a real definition removes it again.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ModelHelpers = PRIBEREN.Model.Helpers;

namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
	public class VariantPartVM: BaseVM
	{
		/// <summary>
		/// Single shared placeholder with no definition; it is added when SelectedVariant becomes
		/// null and removed when a real definition is chosen.
		/// </summary>
		private static readonly Tuple<IBarPartDefinition, string> _DifferentVariant =
			Tuple.Create((IBarPartDefinition)null, Text.Different);

		private readonly BarDefinitionSelectorVM _Owner;
		private readonly IBarPartDefinitionVariableReference _Reference;
		private IBarPartDefinition _SelectedVariant;
		private readonly ObservableCollection<Tuple<IBarPartDefinition, string>> _Variants =
			new ObservableCollection<Tuple<IBarPartDefinition, string>>();

		internal VariantPartVM(BarDefinitionSelectorVM owner, string label, BarPartDefinitionVariantOccurence variableOccurence)
		{
			_Owner = owner;
			_Reference = variableOccurence;
			Label = label;
			// The occurrence's own definition is always entry 0, which the constructor then
			// selects by default.
			_Variants.Add(Tuple.Create(_Reference.PartDefinition, _Reference.PartDefinition.Name));
			var variantOccurence = _Reference as BarPartDefinitionVariantOccurence;
			if(variantOccurence!=null)
			foreach (IBarPartDefinition variant in variantOccurence.Variants)
			{
				_Variants.Add(Tuple.Create(variant, variant.Name));
			}
			_SelectedVariant = _Variants.First().Item1;
		}

		internal VariantPartVM(BarDefinitionSelectorVM owner, string label, IBarPartDefinitionConstReference constPartRef) :
			this(owner, label, constPartRef.VariableOccurence as BarPartDefinitionVariantOccurence)
		{
			// Overrides the default selection by writing the field directly, so no notification is
			// raised, the owner is not told and no placeholder is added.
			_SelectedVariant = constPartRef.PartDefinition;
		}

		public string Label { get; }

		internal IBarPartDefinitionVariableReference Reference => _Reference;

		public IReadOnlyCollection<Tuple<IBarPartDefinition, string>> Variants => _Variants;

		public IBarPartDefinition SelectedVariant
		{
			get => _SelectedVariant;
			set
			{
				// The equality check means repeated null assignments add the placeholder only
				// once.
				if (_SelectedVariant != value)
				{
					_SelectedVariant = value;
					if (_SelectedVariant == null)
					{
						_Variants.Add(_DifferentVariant);
					}
					else if (_Variants.Contains(_DifferentVariant))
					{
						_Variants.Remove(_DifferentVariant);
					}
					NotifyPropertyChanged(nameof(SelectedVariant));
					// The owner is told after the property notification; a null owner is skipped.
					_Owner?.NotifyVariantChanged();
				}
			}
		}
	}
}
