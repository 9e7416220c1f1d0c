/*
 * Wraps each sealing part definition in a child view model that exposes its name, one geometry
 * preview per material profile, and an editable sealing gap starting at 0 mm. Apply only checks
 * validation. OnApply changes nothing, so the entered gaps stay on the Parts items.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.ViewModels.Core;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class SealingGapsVM : CommandVM
    {
        public ICollection<SingleSealingGapVM> Parts { get; } = new List<SingleSealingGapVM>();

        public SealingGapsVM(IEnumerable<ISealingPartDefinition> parts)
        {
            foreach (ISealingPartDefinition ssp in parts)
                Parts.Add(new SingleSealingGapVM(ssp));
        }

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = string.Empty;

            // Validation errors stop the apply before the base check runs, and the error message
            // stays empty in that case.
            if (HasValidationErrors) return false;

            return base.CanApply(out errorMessage);
        }

        protected override bool OnApply()
        {
            return true;
        }

        public class SingleSealingGapVM : BaseVM
        {
            public SingleSealingGapVM(ISealingPartDefinition definition)
            {
                Definition = definition;
                DisplayName = definition.Name;

                // The profiles are copied to a list before the loop, giving one preview per
                // profile in their original order.
                foreach (Model.Geometry.MaterialProfile profile in definition.Profiles.ToList())
                    Previews.Add(new GeometryPreviewItem(profile));
            }

            public ICollection<GeometryPreviewItem> Previews { get; } = new List<GeometryPreviewItem>();

            public ISealingPartDefinition Definition { get; }

            public Model.Data.Units.Millimeter SealingGap { get; set; } = new Model.Data.Units.Millimeter(0.0);

            public string DisplayName { get; }
        }
    }
}
