/*
 * Builds the model instance that matches a definition's runtime type, passing each constructor the
 * parent cast to the type it expects. Null or unrecognised definitions give null. When a reference
 * instance is given, the new instance adopts a referenced copy of that instance's platform object
 * and is inserted at once.
 */
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Fastener;

namespace PRIBEREN.Model
{
    public static class ModelFactory
    {
        public static IInstanceRef Create(IBaseInstanceDefinition definition, IGroup parent, IInstanceRef referenceInstance = null)
        {
            if (definition == null)
                return null;


            IInstanceRef result;
            // A parent of the wrong type becomes null through the as casts rather than failing
            // here.
            switch (definition)
            {
                case IBarVariantDefinition barVariant:
                    result = new BarImpl(barVariant, null, parent as IElement);
                    break;
                case PanelPartDefinition panelPart:
                    // The platform picks the part type; a double layer dummy panel is also a
                    // PanelPartDefinition.
                    result = InstanceHelper.PlatformFactory.CreatePanelPart(panelPart, parent as IPanel);
                    break;
                case SingleFastenerDefinition single:
                    result = new SingleFastenerImpl(single, parent);
                    break;
                case MultipleFastenerDefinition multi:
                    result = new MultipleFastenerImpl(multi, parent as IElement);
                    break;
                case IBarPartDefinitionConstReference segmentRef:
                    if (segmentRef == null || segmentRef.PartDefinition == null)
                        return null;

                    // Segments whose variable occurrence depends on a panel get the
                    // panel-dependant implementation; all others get the plain segment.
                    if (segmentRef.VariableOccurence is BarPartDefinitionPanelDependantOccurence)
                        result = new PanelDependantBarPartSegmentImpl(segmentRef, parent as IBar);
                    else
                        result = new BarPartSegmentImpl(segmentRef, parent as IBar);
                    break;
                default:
                    return null;
            }


            // InitializeFrom takes properties, transformation and tag from the copy, and Insert
            // then builds the native object at that transformation.
            if (referenceInstance != null)
            {
                var referencedPlatformObject = referenceInstance.PlatformObject.CreateReferencedCopy();
                if (referencedPlatformObject == null)
                    throw new System.InvalidOperationException("Cannot create referencedCopy of " + referenceInstance.PlatformObject.GetType()?.ToString());

                result.InitializeFrom(referencedPlatformObject);
                result.Insert();
            }


            return result;
        }
    }
}
