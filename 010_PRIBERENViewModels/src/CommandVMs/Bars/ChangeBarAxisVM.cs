/*
 * View model for the command that replaces the axis of one bar. The user picks a bar first, and
 * only then can an axis be picked in the chosen selection mode. The virtual start, stop and clear
 * hooks only raise text notifications here, so derived classes do the actual picking and set
 * SelectedBar and SelectedAxis. CanApply checks validation, the element, the bar and the axis in
 * that order; OnApply then calls ChangeAxis on the element inside BeginUpdate and EndUpdate, by
 * default with an inverted copy of the picked axis. Several IAxisSelectionVM members here return
 * fixed values.
 */
using PRIBEREN.Model;
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using System.Windows.Input;
using System.Linq;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.Model.Helpers;
using System.Collections.ObjectModel;
using System.Windows;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.Interaction;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
	public class ChangeBarAxisVM : CommandVM, IAxisSelectionVM
	{
		private ContextDependentInstance<IBar> _SelectedBar;

		/// <summary>
		/// Changing the bar also refreshes the bar prompt text and IsAxisSelectionEnabled, which
		/// both depend on it.
		/// </summary>
		public ContextDependentInstance<IBar> SelectedBar
		{
			get
			{
				return _SelectedBar;
			}
			set
			{
				if (_SelectedBar != value)
				{
					_SelectedBar = value;
					NotifyPropertyChanged("SelectedBar");
					NotifyPropertyChanged("SelectionTextBar");
					NotifyPropertyChanged("IsAxisSelectionEnabled");
				}
			}
		}

		private Axis _SelectedAxis;

		protected readonly IElementRef _WorkElement;

		protected bool _IsCompleting;

		public Axis SelectedAxis
		{
			get
			{
				return _SelectedAxis;
			}
			set
			{
				if (_SelectedAxis != value)
				{
					_SelectedAxis = value;
					NotifyPropertyChanged("SelectedAxis");
				}
			}
		}

		/// <summary>
		/// Defaults to true, so OnApply passes an inverted copy of the picked axis unless this is
		/// turned off.
		/// </summary>
		public bool InvertAxes { get; set; } = true;


		public bool ToPlaneActive { get; set; } = true;

		public bool IsToPlaneEnabled { get; set; } = true;

		public bool IsDirectionEnabled { get; set; } = true;

		/// <summary>
		/// Axis picking and CmdSelectAxes need a selected bar.
		/// </summary>
		public bool IsAxisSelectionEnabled
		{
			get
			{
				return SelectedBar != null;
			}
		}

		protected IReadOnlyCollection<Axis> SelectedAxes { get; set; }

		private AxisSelectionMode _SelectionMode = AxisSelectionMode.LongEdge;

		private readonly AxisSelectionHelper _AxisSelectionHelper = new AxisSelectionHelper();

		/// <summary>
		/// A new mode restarts axis picking right away, but only when the mode is not None and a
		/// bar is already selected; without a bar, the mode is only stored.
		/// </summary>
		[Persistent]
		public AxisSelectionMode SelectionMode
		{
			get
			{
				return this._SelectionMode;
			}
			set
			{
				if (this._SelectionMode != value)
				{
					this._SelectionMode = value;
					if (this._SelectionMode != AxisSelectionMode.None && IsAxisSelectionEnabled)
					{
						this.StartAxisSelection(this._SelectionMode);
					}
					base.NotifyPropertyChanged("SelectionMode");
				}
			}
		}

		public ObservableCollection<ListGridItemVM> SelectionModes { get; private set; }

		public Visibility PlaneSelectionVisibility
		{
			get
			{
				return Visibility.Collapsed;
			}
		}

		public ChangeBarAxisVM(IElementRef model)
		{
			_WorkElement = model;
			// Only these three modes are offered in the list, although SelectionMode starts as
			// LongEdge and RefreshAxis also handles BorderFace.
			SelectionModes = new ObservableCollection<ListGridItemVM>
			{
				_AxisSelectionHelper.ShortEdge,
				_AxisSelectionHelper.LongEdge,
				_AxisSelectionHelper.AdjacentEdges
			};
		}

		public string SelectionTextBar
		{
			get
			{
				return SelectedBar != null ? Text.DB["PLT_ChangeBarAxis_003", "Stab ausgewählt"] : Text.DB["PLT_ChangeBarAxis_004", "Stab auswählen"];
			}
		}

		public string SelectionText
		{
			get
			{
				return this._AxisSelectionHelper.GetSelectionText(this.SelectionMode, this.SelectedAxes.Count);
			}
		}

		protected bool IsConfirmOk { get; set; }

		protected virtual void StartBarSelection()
		{
			NotifyPropertyChanged("SelectionTextBar");
		}

		protected virtual void StopBarSelection()
		{
			NotifyPropertyChanged("SelectionTextBar");
		}

		/// <summary>
		/// Clearing the bar also clears the axis, because an axis is picked on the selected bar.
		/// </summary>
		protected virtual void ClearBarSelection()
		{
			NotifyPropertyChanged("SelectionTextBar");
			ClearAxisSelection();
		}

		protected virtual void StartAxisSelection(AxisSelectionMode selectionMode)
		{
			NotifyPropertyChanged("SelectionText");
		}

		/// <summary>
		/// Setting None through the property stops the setter from starting a new pick.
		/// </summary>
		protected virtual void StopAxisSelection()
		{
			this.SelectionMode = AxisSelectionMode.None;
			NotifyPropertyChanged("SelectionText");
		}

		protected virtual void ClearAxisSelection()
		{
			NotifyPropertyChanged("SelectionText");
		}

		protected override bool CanApply(out string errorMessage)
		{
			errorMessage = "";
			if (HasValidationErrors)
			{
				errorMessage = Text.DB["PLT_CreatePanel_027", "Einige Parameter sind ungültig."];
				return false;
			}
			if (_WorkElement == null)
			{
				errorMessage = Text.DB["PLT_CreatePanel_028", "Element ist nicht initialisiert."];
				return false;
			}
			if (SelectedBar == null)
			{
				errorMessage = Text.DB["PLT_CutBars_012", "Kein Stab ausgewählt"];
				return false;
			}
			if (SelectedAxis == null)
			{
				errorMessage = Text.DB["PLT_CreateParametricProfile_008", "Keine Achse ausgewählt"];
				return false;
			}
			return true;
		}

		protected override bool OnApply()
		{
			if (SelectedBar != null && SelectedAxis != null)
			{
				// The bar must belong to the element this command works on; a bar from any other
				// context throws before the model is touched.
				if (SelectedBar.Context != _WorkElement)
				{
					throw new NotImplementedException();
				}
				_WorkElement.BeginUpdate();

				// InvertedCopy is used rather than changing SelectedAxis, so the picked axis stays
				// as it is in the view model.
				_WorkElement.Source.ChangeAxis(SelectedBar.Reference, InvertAxes ? SelectedAxis.InvertedCopy() : SelectedAxis);

				_WorkElement.EndUpdate();
				return true;
			}
			return false;
		}

		public ICommand CmdSelectBar
		{
			get
			{
				// Each command is created on first read and then cached, so the view binds to the
				// same instance every time.
				return _CmdSelectBar ?? (_CmdSelectBar = new RelayCommand(delegate (object param)
				{
					StartBarSelection();
				}, delegate (object param)
				{
					return true;
				}));
			}
		}

		private ICommand _CmdSelectBar;

		/// <summary>The field of the new axis picks the axis again in the chosen mode.</summary>
		public ICommand CmdSelectAxes
		{
			get
			{
				return _CmdSelectAxes ?? (_CmdSelectAxes = new RelayCommand(delegate (object param)
				{
					StartAxisSelection(SelectionMode);
				}, delegate (object param)
				{
					return IsAxisSelectionEnabled;
				}));
			}
		}

		private ICommand _CmdSelectAxes;

		public ICommand CmdRemoveBarSelection
		{
			get
			{
				return _CmdRemoveBarSelection ?? (_CmdRemoveBarSelection = new RelayCommand(delegate (object param)
				{
					ClearBarSelection();
				}, delegate (object param)
				{
					return SelectedBar != null;
				}));
			}
		}

		private ICommand _CmdRemoveBarSelection;

		public ICommand CmdRemoveSelection
		{
			get
			{
				return _CmdRemoveSelection ?? (_CmdRemoveSelection = new RelayCommand(delegate (object param)
				{
					ClearAxisSelection();
				}, delegate (object param)
				{
					return SelectedAxis != null;
				}));
			}
		}

		private ICommand _CmdRemoveSelection;

		/// <summary>
		/// Always Millimeter.Null in this command.
		/// </summary>
		public Millimeter BarOffset
		{
			get
			{
				return Millimeter.Null;
			}
		}

		/// <summary>
		/// Reads as Millimeter.Null and ignores writes, so RefreshAxis always uses that length
		/// here.
		/// </summary>
		public Millimeter PlaneBarLength
		{
			get
			{
				return Millimeter.Null;
			}
			set
			{
				//Nothing
			}
		}

		public IBarDefinition SelectedDefinition
		{
			get { return _SelectedDefinition; }
		}

		private IBarDefinition _SelectedDefinition;

		protected virtual void UpdateSelection()
		{
			this.NotifyPropertyChanged("SelectionText");
			this.NotifyPropertyChanged("SelectionTextBar");
		}

		protected virtual void UpdateSelectionGraphic()
		{
		}

		void IAxisSelectionVM.ClearSelection()
		{
		}

		/// <summary>
		/// The flag is set before the base confirmation runs, so code that runs during it can tell
		/// the command was confirmed with OK.
		/// </summary>
		protected override bool ConfirmOk()
		{
			IsConfirmOk = true;
			return base.ConfirmOk();
		}

		/// <summary>
		/// In BorderFace mode the axis keeps its start and normal, and its end is moved from the
		/// start along the direction by PlaneBarLength in centimetres. In every other mode the axis
		/// is returned unchanged.
		/// </summary>
		public Axis RefreshAxis(Axis ax)
		{
			if (this.SelectionMode == AxisSelectionMode.BorderFace)
			{
				return new Axis(ax.Start, ax.Start.Moved(ax.Direction * this.PlaneBarLength.ToCentimeter().Value), ax.Normal);
			}
			return ax;

		}
	}
}
