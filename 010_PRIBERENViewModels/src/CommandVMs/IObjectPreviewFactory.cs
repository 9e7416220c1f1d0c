/*
 * Builds a DalreLor GdxInterface preview of one DefinitionObject in a GdxFolder view direction.
 */
namespace PRIBEREN.ViewModels.CommandVMs
{
    public interface IObjectPreviewFactory
    {
        DalreLor.GdxInterface CreatePreview(Model.Data.Objects.DefinitionObject obj, GdxFolder.ViewDirection viewDirection, DalreLor.DataItem parm); 
    }
}
