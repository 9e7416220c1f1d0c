/*
 * Creates and initialises model objects, such as panel parts, frameworks and bar work tools, from
 * platform objects or definitions, and triggers generation for an instance.
 */
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
    public interface IModelFactory
    {
        IInstanceRef InitializeObject(IPlatformObject platformObject, IGroup owner);
        IPanelPart CreatePanelPart(IPlatformObject platformObject, IPanel parent);
        IPanelPart CreatePanelPart(IPanelPartDefinition definition, IPanel parent);
        IElementFramework CreateFramework(IElement parent);
        PRIBEREN.Model.Bar.WorkTools.IPlaneTool CreateBarWorkTool(object Enitiy, bool splitOrCut);
        void Generate(IInstanceRef instance);
        IPanelPlatformObject GenerateP();
    }
}
