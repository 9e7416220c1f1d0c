/*
 * Lets the user assign bar part definitions to panel thicknesses. Each DefinablePart in Parts
 * holds a left definition, an optional differing right one, and the thicknesses it covers. Picks
 * arrive through SelectedThicknesses, whose handler diffs it against _PreviousSelectedThicknesses:
 * added values move into SelectedPart and removed values leave every part. Part setters call back
 * into the parent to refresh the geometry preview, hide definitions already in use, and append a
 * blank part once the last one has both sides set. The constructor restores SecondaryDefinitions
 * and RightSideDefinitions, OnApply writes them back, and CanApply allows that only when every
 * available thickness is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs
{
	public class PanelThicknessSelectionVM : CommandVM
	{
		/// <summary>
		/// Wraps a definition with a visibility flag that UpdateDefinitionsVisibilty clears while
		/// any part uses the definition on either side.
		/// </summary>
		public class SelectableBarPartDefinition : BaseVM
		{
			private bool _IsVisible;

			public IBarPartDefinition BarPartDefinition { get; }

			public bool IsVisible
			{
				get
				{
					return _IsVisible;
				}
				set
				{
					if (_IsVisible != value)
					{
						_IsVisible = value;
						NotifyPropertyChanged("IsVisible");
					}
				}
			}

			public SelectableBarPartDefinition(IBarPartDefinition barPartDefinition, bool isVisible = true)
			{
				BarPartDefinition = barPartDefinition;
				IsVisible = isVisible;
			}
		}

		/// <summary>
		/// One available thickness. Number is display text fixed at construction, and
		/// HighlightThicknessNumbers toggles IsHighlighted.
		/// </summary>
		public class HighlightableNumber : BaseVM
		{
			private bool _IsHighlighted;

			public Millimeter Value { get; }

			public string Number { get; }

			public bool IsHighlighted
			{
				get
				{
					return _IsHighlighted;
				}
				set
				{
					if (_IsHighlighted != value)
					{
						_IsHighlighted = value;
						NotifyPropertyChanged("IsHighlighted");
					}
				}
			}

			public HighlightableNumber(Millimeter value, bool isMetric, bool isHighlighted = false)
			{
				Value = value;
				IsHighlighted = isHighlighted;
				// Metric shows the millimetre value as it is. Otherwise the value goes through
				// ToInch(3), except zero, which takes a literal "0" instead of a converted value.
				if (isMetric)
				{
					Number = Value.Value.ToString();
				}
				else if (value.Value == 0.0)
				{
					Number = "0";
				}
				else
				{
					Number = value.ToInch(3).Value.ToString();
				}
			}
		}

		/// <summary>
		/// One row of the assignment. Any change to Thicknesses rebuilds ThicknessRanges and
		/// ThicknessText through ThicknessesCollectionChanged.
		/// </summary>
		public class DefinablePart : BaseVM
		{
			private readonly PanelThicknessSelectionVM _Parent;

			private readonly bool _IsMetric;

			private IInjectorPartDefinition _LeftBarPartDefinition;

			private IInjectorPartDefinition _RightBarPartDefinition;

			private ICommand _CmdDelete;

			private string _ThicknessText = string.Empty;

			private bool _IsSymmetrical = true;

			private Visibility _AsymetricalVisibility = Visibility.Collapsed;

			public ObservableCollection<Millimeter> Thicknesses { get; } = new ObservableCollection<Millimeter>();

			/// <summary>
			/// Runs of adjacent AvailableThicknesses entries; OnApply copies these into the saved
			/// data.
			/// </summary>
			public List<Tuple<Millimeter, Millimeter>> ThicknessRanges { get; } = new List<Tuple<Millimeter, Millimeter>>();

			public IInjectorPartDefinition LeftBarPartDefinition
			{
				get
				{
					return _LeftBarPartDefinition;
				}
				set
				{
					if (_LeftBarPartDefinition != value)
					{
						_LeftBarPartDefinition = value;
						NotifyPropertyChanged("LeftBarPartDefinition");
						// While symmetrical, the right side is mirrored first, and that nested
						// setter already notifies the parent and may call AddNewPart. The second
						// AddNewPart call below then does nothing, because this part is no longer
						// last.
						if (IsSymmetrical)
						{
							RightBarPartDefinition = value;
						}
						if (_Parent != null)
						{
							_Parent.UpdateGeometryPreview();
							_Parent.UpdateDefinitionsVisibilty();
							// Once both sides are set, the parent appends a blank part if this one
							// is last, so the list keeps an empty row to fill.
							if (_LeftBarPartDefinition != null && _RightBarPartDefinition != null)
							{
								_Parent.AddNewPart(this);
							}
						}
					}
				}
			}

			public IInjectorPartDefinition RightBarPartDefinition
			{
				get
				{
					return _RightBarPartDefinition;
				}
				set
				{
					if (_RightBarPartDefinition != value)
					{
						_RightBarPartDefinition = value;
						NotifyPropertyChanged("RightBarPartDefinition");
						if (_Parent != null)
						{
							_Parent.UpdateGeometryPreview();
							_Parent.UpdateDefinitionsVisibilty();
							if (_LeftBarPartDefinition != null && _RightBarPartDefinition != null)
							{
								_Parent.AddNewPart(this);
							}
						}
					}
				}
			}

			public string ThicknessText
			{
				get
				{
					return _ThicknessText;
				}
				set
				{
					if (_ThicknessText != value)
					{
						_ThicknessText = value;
						NotifyPropertyChanged("ThicknessText");
					}
				}
			}

			public bool IsSymmetrical
			{
				get
				{
					return _IsSymmetrical;
				}
				set
				{
					if (_IsSymmetrical != value)
					{
						_IsSymmetrical = value;
						// Turning symmetry back on copies left into right and discards a differing
						// right definition. Turning it off keeps the mirrored right until another
						// one is picked.
						if (_IsSymmetrical)
						{
							RightBarPartDefinition = LeftBarPartDefinition;
							AsymetricalVisibility = Visibility.Collapsed;
						}
						else
						{
							AsymetricalVisibility = Visibility.Visible;
						}
						if (_Parent != null)
						{
							_Parent.UpdateDefinitionsVisibilty();
						}
						NotifyPropertyChanged("IsSymmetrical");
					}
				}
			}

			public Visibility MirrorVisibility
			{
				get
				{
					// Depends on the parent's IsAsymmetricalPossible, which is fixed at
					// construction and is false for centered or non-standard bars.
					if (!_Parent.IsAsymmetricalPossible)
					{
						return Visibility.Collapsed;
					}
					return Visibility.Visible;
				}
			}

			public Visibility AsymetricalVisibility
			{
				get
				{
					return _AsymetricalVisibility;
				}
				set
				{
					if (_AsymetricalVisibility != value)
					{
						_AsymetricalVisibility = value;
						NotifyPropertyChanged("AsymetricalVisibility");
					}
				}
			}

			public ICommand CmdDelete
			{
				get
				{
					// Built lazily once. Its predicate routes through ValidateRemovability, which
					// rejects the trailing blank part and a lone part.
					if (_CmdDelete == null && _Parent != null)
					{
						_CmdDelete = new RelayCommand(delegate
						{
							// The handler is detached before removal so the discarded part stops
							// rebuilding its ranges.
							Thicknesses.CollectionChanged -= ThicknessesCollectionChanged;
							_Parent.RemoveCurrentPart(this);
						}, new Predicate<object>[1]
						{
							(object parameter) => _Parent.ValidateRemovability(this)
						});
					}
					return _CmdDelete;
				}
			}

			internal DefinablePart(PanelThicknessSelectionVM parent, bool isMetric)
			{
				_Parent = parent;
				_IsMetric = isMetric;
				Thicknesses.CollectionChanged += ThicknessesCollectionChanged;
			}

			private void ThicknessesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				// Ranges are rebuilt from scratch on every add or remove. An empty set just clears
				// the text, so GetThicknessText never sees zero ranges from that path.
				ThicknessRanges.Clear();
				if (Thicknesses.Count <= 0)
				{
					ThicknessText = string.Empty;
					return;
				}
				// A single thickness becomes a range from and to itself, whether or not it appears
				// in AvailableThicknesses.
				if (Thicknesses.Count() == 1)
				{
					ThicknessRanges.Add(new Tuple<Millimeter, Millimeter>(new Millimeter(Thicknesses.First().Value), new Millimeter(Thicknesses.First().Value)));
				}
				else
				{
					// Walks AvailableThicknesses in order, using the sorted array only for
					// membership. A range opens at a selected value and closes at the previous
					// value when an unselected value follows, or at the last item. For example,
					// available 10,12,14,16,18 with 12,14,18 selected gives (12,14) and (18,18),
					// shown as "12 - 14, 18".
					Millimeter[] sortedThicknesses = Thicknesses.OrderBy((Millimeter item) => item).ToArray();
					Millimeter rangeStart = null;
					Millimeter previousThickness = null;
					foreach (HighlightableNumber availableThickness in _Parent.AvailableThicknesses)
					{
						if (rangeStart != null && !sortedThicknesses.Contains(availableThickness.Value))
						{
							ThicknessRanges.Add(new Tuple<Millimeter, Millimeter>(rangeStart, previousThickness));
							rangeStart = null;
						}
						if (rangeStart == null && sortedThicknesses.Contains(availableThickness.Value))
						{
							rangeStart = availableThickness.Value;
						}
						// This check comes after the opening check, so a selected last value that
						// stands alone still yields a range from and to that value.
						if (rangeStart != null && availableThickness == _Parent.AvailableThicknesses.Last())
						{
							ThicknessRanges.Add(new Tuple<Millimeter, Millimeter>(rangeStart, availableThickness.Value));
							rangeStart = null;
						}
						previousThickness = availableThickness.Value;
					}
				}
				ThicknessText = GetThicknessText(ThicknessRanges);
			}

			/// <summary>
			/// Joins ranges with ", ". A single-value range shows one number and a wider range
			/// shows "from - to", in millimetres or in inches depending on _IsMetric.
			/// </summary>
			private string GetThicknessText(IEnumerable<Tuple<Millimeter, Millimeter>> thicknessRanges)
			{
				Tuple<Millimeter, Millimeter> lastRange = thicknessRanges.Last();
				string result = string.Empty;
				foreach (Tuple<Millimeter, Millimeter> thicknessRange in thicknessRanges)
				{
					string fromText;
					string toText;
					if (_IsMetric)
					{
						fromText = thicknessRange.Item1.Value.ToString();
						toText = thicknessRange.Item2.Value.ToString();
					}
					else
					{
						fromText = thicknessRange.Item1.ToInch(3).Value.ToString();
						toText = thicknessRange.Item2.ToInch(3).Value.ToString();
					}
					if (thicknessRange.Item1.Value == thicknessRange.Item2.Value)
					{
						result += fromText;
					}
					else
					{
						result = result + fromText + " - " + toText;
					}
					// The separator is left out after the range that Tuple.Equals matches to the
					// final one.
					if (!thicknessRange.Equals(lastRange))
					{
						result += ", ";
					}
				}
				return result;
			}
		}

		private readonly bool _IsMetric;

		private readonly bool _IsCentered;

		private bool _IsThicknessSelectable;

		private DefinablePart _SelectedPart;

		/// <summary>
		/// Values of SelectedThicknesses after the last change, the baseline that ChangeThicknesses
		/// diffs against.
		/// </summary>
		private readonly ObservableCollection<Millimeter> _PreviousSelectedThicknesses;

		private ObservableCollection<GeometryPreviewItem> _GeometryItems;

		public Millimeter MinimumThickness { get; }

		public Millimeter MaximumThickness { get; }

		public ObservableCollection<SelectableBarPartDefinition> AvailableDefinitions { get; }

		public ObservableCollection<DefinablePart> Parts { get; }

		public bool IsThicknessSelectable
		{
			get
			{
				return _IsThicknessSelectable;
			}
			set
			{
				if (_IsThicknessSelectable != value)
				{
					_IsThicknessSelectable = value;
					NotifyPropertyChanged("IsThicknessSelectable");
				}
			}
		}

		public DefinablePart SelectedPart
		{
			get
			{
				return _SelectedPart;
			}
			set
			{
				if (_SelectedPart != value)
				{
					_SelectedPart = value;
					// Thickness picking is enabled only while a part is selected, because
					// ChangeThicknesses has nowhere to put additions otherwise.
					IsThicknessSelectable = _SelectedPart != null;
					HighlightThicknessNumbers();
					UpdateGeometryPreview();
					NotifyPropertyChanged("SelectedPart");
				}
			}
		}

		public List<HighlightableNumber> AvailableThicknesses { get; }

		/// <summary>
		/// Selection across all parts, not just SelectedPart; RemoveCurrentPart and
		/// ChangeThicknesses keep the two in step.
		/// </summary>
		public ObservableCollection<HighlightableNumber> SelectedThicknesses { get; set; }

		public bool IsAsymmetricalPossible { get; }

		public ObservableCollection<GeometryPreviewItem> GeometryItems
		{
			get
			{
				return _GeometryItems;
			}
			private set
			{
				if (_GeometryItems != value)
				{
					_GeometryItems = value;
					NotifyPropertyChanged("GeometryItems");
				}
			}
		}

		public List<PanelDependantDefinitionData> SecondaryDefinitions { get; }

		/// <summary>
		/// Index-aligned with SecondaryDefinitions, where null means that part is symmetrical.
		/// </summary>
		public List<IInjectorPartDefinition> RightSideDefinitions { get; }

		internal PanelThicknessSelectionVM(bool isComposite, bool isCentered, bool isMetric, BarPartType barPartType, PanelSide side, IList<PanelDependantDefinitionData> secondaryDefinitions, IList<IInjectorPartDefinition> rightSideDefinitions, bool isStandardBarDefinition, IList<Millimeter> availableThicknesses, BarDefFolder selectionFolder)
		{
			_IsCentered = isCentered;
			_IsMetric = isMetric;
			SecondaryDefinitions = new List<PanelDependantDefinitionData>(secondaryDefinitions ?? new List<PanelDependantDefinitionData>());
			RightSideDefinitions = new List<IInjectorPartDefinition>(rightSideDefinitions ?? new List<IInjectorPartDefinition>());
			// First and Last are taken as the minimum and maximum, so the list is expected in
			// ascending order and non-empty, since First throws on an empty list.
			MinimumThickness = availableThicknesses.First();
			MaximumThickness = availableThicknesses.Last();
			AvailableThicknesses = new List<HighlightableNumber>();
			foreach (Millimeter availableThickness in availableThicknesses)
			{
				AvailableThicknesses.Add(new HighlightableNumber(availableThickness, _IsMetric));
			}
			AvailableDefinitions = new ObservableCollection<SelectableBarPartDefinition>();
			Parts = new ObservableCollection<DefinablePart>();
			GeometryItems = new ObservableCollection<GeometryPreviewItem>();
			_PreviousSelectedThicknesses = new ObservableCollection<Millimeter>();
			SelectedThicknesses = new ObservableCollection<HighlightableNumber>();
			IsAsymmetricalPossible = !_IsCentered && isStandardBarDefinition;
			foreach (IInjectorPartDefinition definition in from BarPartDefinition item in selectionFolder.Parts
				where item is IInjectorPartDefinition
				select item)
			{
				// Composite bars skip definitions with exactly one profile, and non-composite bars
				// skip those with more than one.
				if (isComposite)
				{
					if (definition.Profiles.Count() == 1)
					{
						continue;
					}
				}
				else if (definition.Profiles.Count() > 1)
				{
					continue;
				}
				if (DynamicPartRefVM.ValidateDefinition(barPartType, definition, side, isStandardBarDefinition, _IsCentered))
				{
					AvailableDefinitions.Add(new SelectableBarPartDefinition(definition));
				}
			}
			// Handlers are attached before RestoreDefinitions, so restored additions to
			// SelectedThicknesses keep the snapshot in sync. Because SelectedPart is still null,
			// ChangeThicknesses adds nothing to parts during the restore.
			AvailableDefinitions.CollectionChanged += AvailableDefinitionsCollectionChanged;
			Parts.CollectionChanged += PartsCollectionChanged;
			GeometryItems.CollectionChanged += GeometryItemsCollectionChanged;
			SelectedThicknesses.CollectionChanged += SelectedThicknessesCollectionChanged;
			RestoreDefinitions();
			// The selection is made before the trailing blank part is appended. With nothing
			// restored it stays null, so picking remains disabled until a part is chosen.
			SelectedPart = Parts.FirstOrDefault();
			Parts.Add(new DefinablePart(this, _IsMetric));
			UpdateDefinitionsVisibilty();
		}

		private void AvailableDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("AvailableDefinitions");
		}

		private void PartsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("Parts");
		}

		private void GeometryItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("GeometryItems");
		}

		private void SelectedThicknessesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// ChangeThicknesses must run before the snapshot is refreshed, because it diffs
			// against the old values.
			ChangeThicknesses();
			_PreviousSelectedThicknesses.Clear();
			foreach (HighlightableNumber selectedThickness in SelectedThicknesses)
			{
				_PreviousSelectedThicknesses.Add(selectedThickness.Value);
			}
			HighlightThicknessNumbers();
		}

		private void RestoreDefinitions()
		{
			// The index pairs each saved definition with the RightSideDefinitions entry at the
			// same position, which is the layout OnApply writes.
			ushort index = 0;
			foreach (PanelDependantDefinitionData secondaryDefinition in SecondaryDefinitions)
			{
				DefinablePart definablePart = new DefinablePart(this, _IsMetric);
				// The part is not in Parts yet, so the setter's AddNewPart call appends nothing
				// here.
				definablePart.LeftBarPartDefinition = secondaryDefinition.PartDefinition;
				foreach (Tuple<Millimeter, Millimeter> thicknessRange in secondaryDefinition.ThicknessRanges)
				{
					// Each stored range is expanded back into individual thicknesses.
					foreach (Millimeter thicknessBetween in ModelRequester.GetPanelThicknessList(thicknessRange.Item1, thicknessRange.Item2, _IsMetric))
					{
						definablePart.Thicknesses.Add(thicknessBetween);
						// Find returns null when a stored thickness is not in the available list.
						// In that case nothing is added to SelectedThicknesses.
						HighlightableNumber availableMatch = AvailableThicknesses.Find((HighlightableNumber item) => item.Value == thicknessBetween);
						if (availableMatch != null)
						{
							SelectedThicknesses.Add(availableMatch);
						}
					}
				}
				// A non-null entry marks a part saved with a differing right definition. A null
				// entry or a shorter list leaves the part symmetrical.
				if (RightSideDefinitions.Count > index && RightSideDefinitions[index] != null)
				{
					definablePart.IsSymmetrical = false;
					definablePart.RightBarPartDefinition = RightSideDefinitions[index];
				}
				Parts.Add(definablePart);
				index = (ushort)(index + 1);
			}
		}

		private void UpdateDefinitionsVisibilty()
		{
			foreach (SelectableBarPartDefinition selectableDefinition in AvailableDefinitions)
			{
				// A definition is hidden while any part uses it on either side and shown again
				// once it is released.
				if (Parts.Any((DefinablePart part) => (part.LeftBarPartDefinition != null && part.LeftBarPartDefinition.Equals(selectableDefinition.BarPartDefinition)) || (part.RightBarPartDefinition != null && part.RightBarPartDefinition.Equals(selectableDefinition.BarPartDefinition))))
				{
					selectableDefinition.IsVisible = false;
				}
				else
				{
					selectableDefinition.IsVisible = true;
				}
			}
		}

		private void UpdateGeometryPreview()
		{
			if (GeometryItems == null)
			{
				return;
			}
			GeometryItems.Clear();
			// Left profiles are drawn in the default style. Right profiles are overlaid red and
			// dashed only for an asymmetric part, since a symmetrical right side equals the left.
			if (SelectedPart?.LeftBarPartDefinition != null)
			{
				foreach (MaterialProfile profile in SelectedPart.LeftBarPartDefinition.Profiles)
				{
					GeometryItems.Add(new GeometryPreviewItem(profile));
				}
			}
			if (SelectedPart?.RightBarPartDefinition != null && !SelectedPart.IsSymmetrical)
			{
				foreach (MaterialProfile rightProfile in SelectedPart.RightBarPartDefinition.Profiles)
				{
					GeometryItems.Add(new GeometryPreviewItem(rightProfile, Colors.Red, Colors.Transparent, GeometryPreviewItem.Dashtype.Dashed));
				}
			}
		}

		private void AddNewPart(DefinablePart lastPart)
		{
			// Appends only when the completed part is last, so completing an earlier row adds no
			// extra blank rows.
			if (lastPart != null && Parts.Count > 0 && lastPart.Equals(Parts.Last()))
			{
				Parts.Add(new DefinablePart(this, _IsMetric));
			}
		}

		private void ChangeThicknesses()
		{
			// Removal path: each value dropped from the selection is taken out of every part
			// holding it. For example, previous {10,12,14} and now {10,14} removes 12 wherever it
			// sits.
			if (SelectedThicknesses.Count < _PreviousSelectedThicknesses.Count)
			{
				foreach (Millimeter removedThickness in _PreviousSelectedThicknesses.Where((Millimeter thickness) => !SelectedThicknesses.Any((HighlightableNumber item) => item.Value == thickness)))
				{
					foreach (DefinablePart affectedPart in Parts.Where((DefinablePart part) => part.Thicknesses.Contains(removedThickness)))
					{
						affectedPart.Thicknesses.Remove(removedThickness);
					}
				}
			}
			else
			{
				// Equal counts, or no SelectedPart, change nothing. Otherwise additions go only to
				// the selected part: previous {10} and now {10,12} adds 12 to SelectedPart.
				if (SelectedThicknesses.Count <= _PreviousSelectedThicknesses.Count || SelectedPart == null)
				{
					return;
				}
				foreach (HighlightableNumber addedThickness in SelectedThicknesses.Where((HighlightableNumber thickness) => !_PreviousSelectedThicknesses.Contains(thickness.Value)))
				{
					SelectedPart.Thicknesses.Add(addedThickness.Value);
				}
			}
		}

		private void HighlightThicknessNumbers()
		{
			if (_SelectedPart != null)
			{
				foreach (HighlightableNumber availableThickness in AvailableThicknesses)
				{
					// Highlights exactly the numbers owned by the selected part; with no
					// selection, all highlights are cleared.
					availableThickness.IsHighlighted = _SelectedPart.Thicknesses.Contains(availableThickness.Value);
				}
				return;
			}
			foreach (HighlightableNumber availableThickness in AvailableThicknesses)
			{
				availableThickness.IsHighlighted = false;
			}
		}

		private bool ValidateRemovability(DefinablePart partToBeValidated)
		{
			// Refuses to remove the last remaining part and any part missing a side, which
			// includes the trailing blank part.
			if (partToBeValidated == null || Parts.Count <= 1)
			{
				return false;
			}
			if (partToBeValidated.LeftBarPartDefinition == null || partToBeValidated.RightBarPartDefinition == null)
			{
				return false;
			}
			return true;
		}

		private void RemoveCurrentPart(DefinablePart partToBeRemoved)
		{
			if (partToBeRemoved == null)
			{
				return;
			}
			// Each value leaves the snapshot before leaving SelectedThicknesses. When the removal
			// fires the handler, both counts are equal, so ChangeThicknesses returns without
			// touching the Thicknesses collection enumerated here.
			foreach (Millimeter thickness in partToBeRemoved.Thicknesses)
			{
				_PreviousSelectedThicknesses.Remove(thickness);
				if (SelectedThicknesses.Any((HighlightableNumber item) => item.Value == thickness))
				{
					SelectedThicknesses.Remove(SelectedThicknesses.First((HighlightableNumber item) => item.Value == thickness));
				}
			}
			// Clearing the selection first resets highlights and the preview before the part
			// disappears.
			if (SelectedPart != null && SelectedPart.Equals(partToBeRemoved))
			{
				SelectedPart = null;
			}
			Parts.Remove(partToBeRemoved);
			UpdateDefinitionsVisibilty();
		}

		protected override bool CanApply()
		{
			// Compares counts only: apply is allowed once as many thicknesses are selected as are
			// available.
			return SelectedThicknesses.Count == AvailableThicknesses.Count;
		}

		protected override bool OnApply()
		{
			// Both outputs are rebuilt from scratch. Parts without a left definition, such as the
			// trailing blank part, are skipped.
			SecondaryDefinitions.Clear();
			RightSideDefinitions.Clear();
			foreach (DefinablePart part in Parts)
			{
				if (part.LeftBarPartDefinition == null)
				{
					continue;
				}
				PanelDependantDefinitionData panelDependantDefinitionData = new PanelDependantDefinitionData(part.LeftBarPartDefinition, null);
				foreach (Tuple<Millimeter, Millimeter> thicknessRange in part.ThicknessRanges)
				{
					panelDependantDefinitionData.ThicknessRanges.Add(thicknessRange);
				}
				SecondaryDefinitions.Add(panelDependantDefinitionData);
				// Centered bars write no right-side entries at all.
				if (!_IsCentered)
				{
					if (!part.IsSymmetrical && part.RightBarPartDefinition != null && !part.RightBarPartDefinition.Equals(part.LeftBarPartDefinition))
					{
						// A differing right part always adds one entry, which keeps the index
						// alignment for the parts after it.
						if (part.RightBarPartDefinition is ISealingPartDefinition item)
						{
							RightSideDefinitions.Add(item);
						}
						else
						{
							RightSideDefinitions.Add(part.RightBarPartDefinition);
						}
					}
					else
					{
						RightSideDefinitions.Add(null);
					}
				}
			}
			return true;
		}

		protected override void OnComplete()
		{
			// Detaches the handlers that the constructor attached to the parent-level collections.
			AvailableDefinitions.CollectionChanged -= AvailableDefinitionsCollectionChanged;
			Parts.CollectionChanged -= PartsCollectionChanged;
			GeometryItems.CollectionChanged -= GeometryItemsCollectionChanged;
			SelectedThicknesses.CollectionChanged -= SelectedThicknessesCollectionChanged;
		}
	}
}
