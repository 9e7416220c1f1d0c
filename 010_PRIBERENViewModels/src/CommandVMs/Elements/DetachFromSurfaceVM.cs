/*
 * Abstract command that, when applied, calls DetachSurface on every element in its selection and
 * then lets the subclass clear that selection. Applying is refused with a localized message when
 * the selection is null or empty; otherwise the base class check decides.
 */
namespace PRIBEREN.ViewModels.CommandVMs.Elements {
  using System.Collections.Generic;
  using System.Linq;

  using Model;
  using ViewModels.Core;

  /// <summary>
  /// Base class for commands that detach the selected elements from their surface.
  /// </summary>
  public abstract class DetachFromSurfaceVM : CommandVM {

    protected abstract void ClearSelection();

    public DetachFromSurfaceVM(IFacadeRef facade) {
      this.Facade = facade;
      this.SelectedElements = new List<IElementRef>();
    }

    protected IFacadeRef Facade { get; }
    protected IReadOnlyCollection<IElementRef> SelectedElements { get; set; }

    protected override bool CanApply(out string errorMessage) {
      if (SelectedElements == null) {
        errorMessage = Text.DB["PLT_DetachFromSurfaceVM_001", "Keine Elemente ausgewählt"];
        return false;
      }

      if (!SelectedElements.Any()) {
        errorMessage = Text.DB["PLT_DetachFromSurfaceVM_001", "Keine Elemente ausgewählt"];
        return false;
      }
      return base.CanApply(out errorMessage);
    }

    protected override bool OnApply() {
      foreach (var element in this.SelectedElements) {
        element.DetachSurface();
      }
      // Runs only after every detach call has returned; each subclass decides how its own
      // selection is emptied.
      ClearSelection();
      return true;
    }

  }
}
