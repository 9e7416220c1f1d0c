/*
 * Contract for mapping list items between a master list and a target list, in both directions.
 */
namespace PRIBEREN.Views.Behaviors
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);

        object ConvertBack(object targetListItem);
    }
}
