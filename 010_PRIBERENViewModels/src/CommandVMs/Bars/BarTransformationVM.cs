/*
 * Base view model for commands that move and rotate the selected bars of one element, with one X
 * shift, one Y shift, one rotation and one orientation applied to the whole selection. Derived
 * classes supply the selection and read and write per-bar values through the abstract *Impl
 * members; the public Active* properties show the values of the last selected bar and write to
 * every selected bar. Setters run only while AllowUpdates is true and set it to false while they
 * raise change notifications. OnApply then writes each bar's values into the model between
 * BeginUpdate and EndUpdate on the elevation. For Normal-oriented bars, Y is stored divided by the
 * sine of half the route's surface angle and multiplied back before it is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.Model.Bar;

namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
	public abstract class BarTransformationVM : CommandVM
	{
		/// <summary>
		/// Element whose update bracket wraps the write-back in OnApply.
		/// </summary>
		protected readonly IElementRef _Elevation;

		protected abstract IReadOnlyCollection<ContextDependentInstance<IBar>> SelectedBars { get; }

		public bool HasSelection => SelectedBars.Any();

		/// <summary>
		/// Defaults to false, so the X, Y, rotation and orientation setters do nothing until a
		/// derived class sets it to true.
		/// </summary>
		protected bool AllowUpdates { get; set; }

		private readonly BarRotationAlignment _RotationAlignment = BarRotationAlignment.Middle;

		public Millimeter ActiveXTranslation
		{
			get { return GetXTranslationFor(ActiveBar); }
			set { SetXTranslations(value); }
		}

		public Millimeter ActiveYTranslation
		{
			get { return GetYTranslationFor(ActiveBar); }
			set { SetYTranslations(value); }
		}

		public Radian ActiveRotation
		{
			get { return GetRotationFor(ActiveBar); }
			set { SetRotations(value); }
		}

		public AxisTransformOrientation ActiveOrientation
		{
			get { return GetOrientation(); }
			set { SetOrientations(value); }
		}


		/// <summary>
		/// The setter raises a change notification only when a different set instance is assigned;
		/// changes made to the set in place must raise it themselves.
		/// </summary>
		public HashSet<AxisTransformOrientation> AvailableOrientations
		{
			get { return _AvailableOrientations; }
			protected set
			{
				if (_AvailableOrientations != value)
				{
					_AvailableOrientations = value;
					NotifyPropertyChanged(nameof(AvailableOrientations));
				}
			}
		}

		private HashSet<AxisTransformOrientation> _AvailableOrientations = new HashSet<AxisTransformOrientation>();

		/// <summary>
		/// The most recently added bar stands for the whole selection in the Active* getters and in
		/// the change-notification checks; it is null when nothing is selected.
		/// </summary>
		protected ContextDependentInstance<IBar> ActiveBar
		{
			get
			{
				return SelectedBars.Any()
						   ? SelectedBars.Last()
						   : null;
			}
		}

		protected BarTransformationVM(IElementRef elevation)
		{
			_Elevation = elevation;
		}

		protected override void OnComplete()
		{
			StopSelection();
		}

		/// <summary>
		/// Checks the selection first and the input second, so an empty selection reports its own
		/// message even when the input is invalid; otherwise the result is true.
		/// </summary>
		protected override bool CanApply(out string errorMessage)
		{
			errorMessage = "";
			if (!SelectedBars.Any())
			{
				errorMessage = Text.DB["PLT_BarTransformation_001", "Keine Stabauswahl"];
				return false;
			}
			if (!IsInputValid)
			{
				errorMessage = Text.DB["PLT_BarTransformation_002", "Die Eingabe enthält ungültige Werte."];
				return false;
			}
			return string.IsNullOrEmpty(errorMessage);
		}

		protected override bool OnApply()
		{
			_Elevation.BeginUpdate();
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				// The recalculated Y is passed here, so a Normal-oriented bar gets its stored Y
				// scaled back by the sine factor.
				bar.Reference.SetTransformation(GetOrientationFor(bar), GetXTranslationFor(bar), GetRecalculatedYTranslationFor(bar), GetRotationFor(bar), _RotationAlignment);
			}

			_Elevation.EndUpdate();
			return true;
		}

		public bool IsInputValid { get; set; } = true;

		public bool HasNormalOrientedBars()
		{
			return SelectedBars.Select(bar => GetOrientationFor(bar)).Any(orientation => orientation == AxisTransformOrientation.Normal);
		}

		/// <summary>
		/// The null guards in this and the next getters let the Active* properties return Normal,
		/// Millimeter.Null or R0 when nothing is selected.
		/// </summary>
		protected internal AxisTransformOrientation GetOrientationFor(ContextDependentInstance<IBar> bar)
		{
			if (bar == null)
				return AxisTransformOrientation.Normal;

			return GetOrientationForImpl(bar);
		}

		protected internal Millimeter GetXTranslationFor(ContextDependentInstance<IBar> bar)
		{
			if (bar == null)
				return Millimeter.Null;

			return GetXTranslationForImpl(bar);
		}

		protected internal Millimeter GetYTranslationFor(ContextDependentInstance<IBar> bar)
		{
			if (bar == null)
				return Millimeter.Null;

			return GetYTranslationForImpl(bar);
		}

		/// <summary>
		/// Example: with a surface angle of 60° the factor is sin 30° = 0.5, so a stored Y of 20 mm
		/// on a Normal-oriented bar gives 10 mm; other orientations return the stored value
		/// unchanged.
		/// </summary>
		public Millimeter GetRecalculatedYTranslationFor(ContextDependentInstance<IBar> bar)
		{
			if (bar != null && GetOrientationFor(bar) == AxisTransformOrientation.Normal)
				return GetYTranslationFor(bar) * UnitOperations.Sin(bar.Reference.Route.SurfaceAngle / 2d);
			return GetYTranslationFor(bar);
		}

		public Millimeter GetRecalculatedYTranslation()
		{
			return GetRecalculatedYTranslationFor(ActiveBar);
		}

		/// <summary>
		/// Undoes GetRecalculatedYTranslationFor: with the same 60° angle, an input of 10 mm is
		/// stored as 10 / 0.5 = 20 mm. The angle is always read from the active bar.
		/// </summary>
		public void SetYTranslation(Millimeter yTranslation)
		{
			if (ActiveBar == null)
				return;
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				if (GetOrientationFor(bar) != AxisTransformOrientation.Normal)
				{
					SetYTranslationFor(bar, yTranslation);
				}
				else
				{
					SetYTranslationFor(bar, yTranslation / UnitOperations.Sin(ActiveBar.Reference.Route.SurfaceAngle / 2d));
				}
			}
		}

		protected internal Radian GetRotationFor(ContextDependentInstance<IBar> bar)
		{
			if (bar == null)
				return Radian.R0;

			return GetRotationForImpl(bar);
		}

		/// <summary>
		/// Returns Different when the selected bars do not all share one orientation, and Normal
		/// when the selection is empty.
		/// </summary>
		protected internal AxisTransformOrientation GetOrientation()
		{
			if (!SelectedBars.Any())
				return AxisTransformOrientation.Normal;

			AxisTransformOrientation overallOrientation = GetOrientationFor(SelectedBars.First());
			if (SelectedBars.Any(bar => GetOrientationFor(bar) != overallOrientation))
				return AxisTransformOrientation.Different;
			return overallOrientation;
		}

		protected internal void SetXTranslations(Millimeter value)
		{
			// The early exit compares against the active bar only, so when the new value equals
			// the active bar's value the other selected bars are left as they are.
			if (!AllowUpdates || GetXTranslationFor(ActiveBar) == value)
				return;
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				SetXTranslationForImpl(bar, value);
			}
			if (SelectedBars.Any())
			{
				// With AllowUpdates off, a bound control that writes the value back during the
				// notification hits the guard above and returns. The finally block turns it on
				// again even if a handler throws.
				AllowUpdates = false;
				try
				{
					NotifyPropertyChanged(nameof(ActiveXTranslation));
				}
				finally
				{
					AllowUpdates = true;
				}
			}
		}

		protected internal void SetYTranslationFor(ContextDependentInstance<IBar> bar, Millimeter value)
		{
			// Unlike the other setters, this one checks each bar on its own, so only bars whose
			// value differs are written.
			if (!AllowUpdates || GetYTranslationFor(bar) == value)
				return;
			SetYTranslationForImpl(bar, value);
			if (bar == ActiveBar)
			{
				AllowUpdates = false;
				try
				{
					NotifyPropertyChanged(nameof(ActiveYTranslation));
				}
				finally
				{
					AllowUpdates = true;
				}
			}
		}

		protected internal void SetYTranslations(Millimeter value)
		{
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				SetYTranslationFor(bar, value);
			}
		}

		protected internal void SetRotations(Radian value)
		{
			if (!AllowUpdates || GetRotationFor(ActiveBar) == value)
				return;
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				SetRotationForImpl(bar, value);
			}
			if (SelectedBars.Any())
			{
				AllowUpdates = false;
				try
				{
					NotifyPropertyChanged(nameof(ActiveRotation));
				}
				finally
				{
					AllowUpdates = true;
				}
			}
		}

		/// <summary>
		/// Different only describes a mixed selection and cannot be stored on a bar, so it is
		/// rejected here.
		/// </summary>
		protected internal void SetOrientationFor(ContextDependentInstance<IBar> bar, AxisTransformOrientation value, bool triggerEvents)
		{
			if (value == AxisTransformOrientation.Different)
				throw new InvalidOperationException("AxisTransformOrientation.Different ist kein Zulässiger Wert");
			if (GetOrientationFor(bar) != value)
			{
				SetOrientationForImpl(bar, value);
			}
			if (bar == ActiveBar & triggerEvents)
			{
				if (triggerEvents)
				{
					AllowUpdates = false;
					try
					{
						NotifyPropertyChanged(nameof(ActiveOrientation));
					}
					finally
					{
						AllowUpdates = true;
					}
				}
			}
		}

		private void SetOrientations(AxisTransformOrientation value)
		{
			if (!AllowUpdates || GetOrientation() == value)
				return;
			if (value != AxisTransformOrientation.Different)
			{
				// The set is changed in place, so its own setter does not fire and the
				// notification is raised by hand. After one orientation is chosen for all bars,
				// the Different entry is removed from the choices.
				AvailableOrientations.RemoveWhere(item => item == AxisTransformOrientation.Different);
				NotifyPropertyChanged(nameof(AvailableOrientations));
			}
			foreach (ContextDependentInstance<IBar> bar in SelectedBars)
			{
				SetOrientationFor(bar, value, true);
			}
		}

		protected internal void SetTransformationFor(ContextDependentInstance<IBar> bar, Millimeter xtranslation, Millimeter ytranslation, Radian rotation)
		{
			// Y is stored in the same divided form that SetYTranslation uses, so OnApply
			// multiplies it back to the given value.
			Millimeter num = GetOrientationFor(bar) == AxisTransformOrientation.Normal ? ytranslation / UnitOperations.Sin(bar.Reference.Route.SurfaceAngle / 2d) : ytranslation;
			SetXTranslationForImpl(bar, xtranslation);
			SetYTranslationForImpl(bar, num);
			SetRotationForImpl(bar, rotation);
		}

		protected abstract AxisTransformOrientation GetOrientationForImpl(ContextDependentInstance<IBar> bar);

		protected abstract Millimeter GetXTranslationForImpl(ContextDependentInstance<IBar> bar);

		protected abstract Millimeter GetYTranslationForImpl(ContextDependentInstance<IBar> bar);

		protected abstract Radian GetRotationForImpl(ContextDependentInstance<IBar> bar);

		protected abstract void SetXTranslationForImpl(ContextDependentInstance<IBar> bar, Millimeter value);

		protected abstract void SetYTranslationForImpl(ContextDependentInstance<IBar> bar, Millimeter value);

		protected abstract void SetRotationForImpl(ContextDependentInstance<IBar> bar, Radian value);

		protected abstract void SetOrientationForImpl(ContextDependentInstance<IBar> bar, AxisTransformOrientation value);

		/// <summary>
		/// Derived classes start picking bars here and may pass bars that start out selected;
		/// StopSelection ends it, and OnComplete calls StopSelection.
		/// </summary>
		protected abstract void StartSelection(IReadOnlyCollection<ContextDependentInstance<IBar>> preSelection = null);

		protected abstract void StopSelection();
	}
}
