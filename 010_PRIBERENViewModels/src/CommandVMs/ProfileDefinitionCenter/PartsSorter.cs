/*
 * Orders PartVM items for a non-generic sort: the criterion and direction set at construction, or
 * later through the properties, pick which part field is compared, and descending order swaps the
 * operands.
 */
using System;
using System.Collections;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    public class PartsSorter : IComparer
    {
        public SortingCriterias SortCriteria { get; set; }
        public SortingTypes SortType { get; set; }

        public PartsSorter(SortingCriterias criteria, SortingTypes sortingType)
        {
            SortCriteria = criteria;
            SortType = sortingType;
        }

        public int Compare(object firstPart, object secondPart)
        {
            // Each argument must be a PartVM; anything else becomes null and the member access
            // below throws.
            var part1 = firstPart as PartVM;
            var part2 = secondPart as PartVM;

            // Any SortType other than Ascending sorts descending.
            var ascending = SortType == SortingTypes.Ascending;
            switch (SortCriteria)
            {
                case SortingCriterias.Name:
                    // Null names compare as empty strings, so they come first in ascending order.
                    if (ascending)
                        return (part1.Name ?? string.Empty).CompareTo(part2.Name ?? string.Empty);

                    return (part2.Name ?? string.Empty).CompareTo(part1.Name ?? string.Empty);

                case SortingCriterias.ArticleNumber:
                    if (ascending)
                        return part1.ItemNumber.CompareTo(part2.ItemNumber);

                    return part2.ItemNumber.CompareTo(part1.ItemNumber);

                case SortingCriterias.ChangeDate:
                    if (ascending)
                        return part1.ChangedTime.CompareTo(part2.ChangedTime);

                    return part2.ChangedTime.CompareTo(part1.ChangedTime);

                case SortingCriterias.CreateDate:
                    if (ascending)
                        return part1.CreatedTime.CompareTo(part2.CreatedTime);

                    return part2.CreatedTime.CompareTo(part1.CreatedTime);

                // A new SortingCriterias value needs its own case, or sorting by it throws.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
