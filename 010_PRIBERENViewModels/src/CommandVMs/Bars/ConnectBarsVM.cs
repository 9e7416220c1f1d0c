/*
 * Keeps a selection of bars for one element and, on apply, connects them on that element. The base
 * class never assigns _SelectedBars itself; the protected, virtual StartSelection, ClearSelection
 * and UpdateSelection are where the selection is expected to change, and the base versions only
 * refresh the selection label. UpdateSelection also tracks whether the selected bars share a
 * definition. OnApply uses that result to ask the user for confirmation before connecting bars
 * with different definitions. After a successful connect it clears the selection and resets the
 * flag.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
	public class ConnectBarsVM : CommandVM
	{
		#region private members

		protected IReadOnlyCollection<ContextDependentInstance<IBar>> _SelectedBars = null;

		protected readonly IElement _WorkElement;

		private ICommand _CmdSelectBars = null;
		private ICommand _CmdRemoveBars = null;

		/// <summary>
		/// Starts true and is only set false by UpdateSelection; while more than one bar stays
		/// selected it is not recomputed, so it stays false until the selection drops to one or
		/// none, or until an apply resets it.
		/// </summary>
		protected bool _IsDefinitionIdOfSelectedBarsEqual = true;

		#endregion

		#region construction

		public ConnectBarsVM(IElement model)
		{
			_WorkElement = model;
		}
		#endregion

		#region Public Properties

		public string SelectionText
		{
			get
			{
				// With a null selection the null-conditional count is null, so both comparisons
				// are false and the prompt text is returned.
				if (_SelectedBars?.Count == 1)
				{
					return Text.DB["PLT_CreateBar_013", "1 Stab ausgewählt"];
				}
				else if (_SelectedBars?.Count > 1)
				{
					return string.Format(Text.DB["PLT_ConnectBars_001", "{0} Stäbe ausgewählt"], _SelectedBars?.Count);
				}

				return Text.DB["PLT_CreateBar_039", "Stäbe auswählen"];
			}
		}

		#endregion

		protected virtual void StartSelection(IReadOnlyCollection<ContextDependentInstance<IBar>> preselectedBars)
		{
			NotifyPropertyChanged(nameof(SelectionText));
		}

		protected virtual void ClearSelection()
		{
			NotifyPropertyChanged(nameof(SelectionText));
		}

		#region CommandVM implementation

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
			// Connecting needs at least two bars: with zero or one selected, apply is refused with
			// a message.
			if (_SelectedBars == null || _SelectedBars.Count < 2)
			{
				errorMessage = Text.DB["PLT_ConnectBars_002", "Mindestens zwei Stäbe auswählen."];
				return false;
			}
			return true;
		}

		protected override bool OnApply()
		{
			{
				if (!_IsDefinitionIdOfSelectedBarsEqual)
				{
					var message = Text.DB["PLT_ConnectBars_003", "Stäbe mit unterschiedlichen Definitionen verbinden?"];
					// Answering No returns false and leaves the selection and flag untouched, so
					// the user can change the selection and retry.
					if (MessageBox(message, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
					{
						return false;
					}
				}

				if (_SelectedBars?.Count > 0)
				{
					// Only the first bar's context is compared with the work element; if its
					// source is another element, apply throws instead of connecting.
					if (_SelectedBars.First().Context?.Source != _WorkElement)
					{
						throw new NotImplementedException("cannot connect bars of child elements");
					}
					// The connect runs between BeginUpdate and EndUpdate on the work element.
					_WorkElement.BeginUpdate();
					_WorkElement.ConnectBars(_SelectedBars.Select(x => x.Reference).ToList());
					_WorkElement.EndUpdate();

					ClearSelection();
				}
				// Reset even when nothing was selected, so the next selection starts assuming
				// equal definitions.
				_IsDefinitionIdOfSelectedBarsEqual = true;
			}
			return true;
		}

		#endregion

		#region Public Commands

		public ICommand CmdSelectBars
		{
			get
			{
				if (_CmdSelectBars == null)
				{
					_CmdSelectBars = new RelayCommand(param =>
					{
						// Passes null, so selection starts with no preselected bars.
						StartSelection(null);
					},
					param =>
					{
						return true;
					});
				}
				return _CmdSelectBars;
			}
		}

		public ICommand CmdRemoveBars
		{
			get
			{
				if (_CmdRemoveBars == null)
				{
					_CmdRemoveBars = new RelayCommand(param =>
					{
						ClearSelection();
					},
					param =>
					{
						// Enabled only while one or more bars are selected; a null selection
						// yields null, which counts as false.
						return _SelectedBars?.Count > 0;
					});
				}
				return _CmdRemoveBars;
			}
		}

		#endregion

		protected virtual void UpdateSelection()
		{
			if (_SelectedBars?.Count > 1 && _IsDefinitionIdOfSelectedBarsEqual)
			{
				// Compares only the first and last bar: with three bars A, B, C, only A and C are
				// checked, and B is never checked.
				_IsDefinitionIdOfSelectedBarsEqual = ModelRequester.AreBarVariantsEqual(_SelectedBars.First().Reference, _SelectedBars.Last().Reference);
			}
			else if (_SelectedBars == null || _SelectedBars?.Count <= 1)
			{
				_IsDefinitionIdOfSelectedBarsEqual = true;
			}
			NotifyPropertyChanged(nameof(SelectionText));
			RefreshWindow();
		}
	}
}
