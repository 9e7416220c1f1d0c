using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
    /// <summary>
    /// The platform's side of the model (InstanceHelper.PlatformFactory): creates platform objects
    /// and the model objects only the platform implements (panels, panel parts, frameworks).
    /// </summary>
    public interface IPlatformObjectsFactory : IModelFactory
    {
        IPlatformObject CreatePlatformObject(IInstanceRef instance);

        IPlatformObject CreatePlatformObject(IInstance instance);

        IPlatformObject ResetBody(IPlatformObject platformObject);

        IPanel CreatePanel(IPanelDefinition definition, IPlanarSurface surface, IElement owner);

        void UpdateMachinings(ElementRef elementRef, List<ContextDependentInstance> instances);

        IManufacturingDrawing CreateManufacturingDrawing(ManufacturingDrawingSettings settings, CutClass cutClass);
    }
}
