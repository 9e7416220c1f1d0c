/*
 * Assigns tags to bar segments and panels so that parts which an IPartComparer judges equal share
 * one tag. Each method first resets every part to an empty tag and then walks the parts in order.
 * The first part that is still empty gets a new tag whose prefix depends on the tagging mode and
 * whose number is the current counter in tagPrefixes, and that counter is then incremented. Every
 * later equal part receives the same tag. tagPrefixes is shared, mutable state, and parts that
 * match no rule keep the empty tag.
 */
using Bravatec;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.Tagging
{
    public class TaggingCalculator
    {
        public static void CalculateBarTags(ICollection<IBarPartSegment> segments, IList<CutClassTagging> checkedCutClasses, IList<ExtendedTagging> checkedExtendedTagging, Dictionary<string, int> tagPrefixes, TaggingMode taggingMode, bool hideEmptyTags, IPartComparer partComparer)
        {
            // Fantom replaces Empty when empty tags are hidden; the same value marks a part as
            // still untagged in the loop below.
            Tag emptyTag = hideEmptyTags ? Tag.Fantom : Tag.Empty;
            foreach (IBarPartSegment bps in segments)
            {
                bps.Tag = emptyTag;
            }
            int partsCount = segments.Count;
            IList<IBarPartSegment> segList = segments.ToList();
            for (int i = 0; i < partsCount; i++)
            {
                Tag currentTag = emptyTag;
                // Parts already tagged as equal to an earlier part are skipped, so each group of
                // equal parts uses one counter value.
                if (segList[i].Tag == emptyTag)
                {
                    if (taggingMode == TaggingMode.All)
                    {
                        // Takes the first entry of tagPrefixes in the dictionary's enumeration
                        // order; with a single entry P mapped to 5, the part gets prefix P with
                        // number 5 and the counter becomes 6.
                        currentTag = new Tag(tagPrefixes.ElementAt(0).Key, tagPrefixes.ElementAt(0).Value);
                        tagPrefixes[tagPrefixes.ElementAt(0).Key] = tagPrefixes.ElementAt(0).Value + 1;

                    }
                    else if (taggingMode == TaggingMode.CutClasses)
                    {
                        // TakeWhile followed by Count gives the index of the first checked cut
                        // class whose display name and panel side match the segment, or the list
                        // count if none matches; with three entries and the match at the second,
                        // the result is 1.
                        int indexFound = checkedCutClasses.TakeWhile(t => !(segList[i].DefinitionOccurence.CutClass.CutClass.DisplayName == t.DisplayName && segList[i].DefinitionOccurence.CutClass.PanelSide == t.PanelSide)).Count();
                        if (indexFound == checkedCutClasses.Count)
                        {
                            // An unmatched segment keeps the empty tag and tags no equal segments;
                            // each of those is tested again when the loop reaches it.
                            continue;
                        }
                        string tagString = checkedCutClasses[indexFound].Tag;
                        // tagPrefixes must contain every tag string of the checked entries,
                        // because its indexer throws KeyNotFoundException otherwise.
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    else if (taggingMode == TaggingMode.ExtendedMaterial)
                    {
                        //hold the current index of the first matching tag

                        int indexFound = checkedExtendedTagging.TakeWhile(t => !(segList[i].Definition.Material.InternalName == t.InternalName)).Count();
                        // Skips the segment when its material matches no extended entry, or when
                        // cut classes are checked and the segment's cut class matches none of
                        // them, so a checked cut class list narrows extended tagging.
                        if (indexFound == checkedExtendedTagging.Count || (checkedCutClasses.Count > 0 && checkedCutClasses.TakeWhile(t => !(segList[i].DefinitionOccurence.CutClass.CutClass.DisplayName == t.DisplayName && segList[i].DefinitionOccurence.CutClass.PanelSide == t.PanelSide)).Count() == checkedCutClasses.Count))
                        {
                            continue;
                        }
                        string tagString = checkedExtendedTagging[indexFound].Tag;
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    else if (taggingMode == TaggingMode.ExtendedItemnumber)
                    {
                        // Same as the material mode, except that the lookup compares the
                        // definition's item number value with each entry's InternalName.
                        int indexFound = checkedExtendedTagging.TakeWhile(t => !(segList[i].Definition.ItemNumber.Value == t.InternalName)).Count();
                        if (indexFound == checkedExtendedTagging.Count || (checkedCutClasses.Count > 0 &&
                            checkedCutClasses.TakeWhile(t => !(segList[i].DefinitionOccurence.CutClass.CutClass.DisplayName == t.DisplayName && segList[i].DefinitionOccurence.CutClass.PanelSide == t.PanelSide)).Count() == checkedCutClasses.Count))
                        {
                            continue;
                        }
                        string tagString = checkedExtendedTagging[indexFound].Tag;
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    segList[i].Tag = currentTag;
                    // Only later parts are scanned, so an earlier part that was skipped never
                    // receives this tag.
                    for (int j = i + 1; j < partsCount; j++)
                    {
                        if (partComparer.AreEqual(segList[i], segList[j]))
                        {
                            segList[j].Tag = currentTag;
                        }
                    }
                }
            }
        }

        public static void CalculatePanelTags(IEnumerable<IPanel> panels, IList<CutClassTagging> checkedCutClasses, IList<ExtendedTagging> checkedExtendedTagging, Dictionary<string, int> tagPrefixes, TaggingMode taggingMode, bool hideEmptyTags, IPartComparer partComparer)
        {
            Tag emptyTag = hideEmptyTags ? Tag.Fantom : Tag.Empty;
            foreach (IPanel p in panels)
            {
                p.Tag = emptyTag;
            }
            int partsCount = panels.Count();
            List<IPanel> panelList = panels.ToList();
            for (int i = 0; i < partsCount; i++)
            {
                Tag currentTag = emptyTag;
                if (panelList[i].Tag == emptyTag)
                {
                    if (taggingMode == TaggingMode.All)
                    {
                        currentTag = new Tag(tagPrefixes.ElementAt(0).Key, tagPrefixes.ElementAt(0).Value);
                        tagPrefixes[tagPrefixes.ElementAt(0).Key] = tagPrefixes.ElementAt(0).Value + 1;
                    }
                    else if (taggingMode == TaggingMode.CutClasses)
                    {
                        // The panel's own cut class is not consulted: the first checked cut class
                        // with IsPanel set supplies the tag for every panel, and if none is set,
                        // no panel is tagged in this mode.
                        int indexFound = checkedCutClasses.TakeWhile(t => !t.IsPanel).Count();
                        if (indexFound == checkedCutClasses.Count)
                        {
                            continue;
                        }
                        string tagString = checkedCutClasses[indexFound].Tag;
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    else if (taggingMode == TaggingMode.ExtendedMaterial)
                    {
                        // indexFound stops at the first entry whose InternalName equals the
                        // material's, or at an entry named "Multi" when the panel has no material
                        // or no material display name; otherwise it ends at the list count.
                        int indexFound = 0;
                        foreach(ExtendedTagging et in checkedExtendedTagging)
                        {
                            if (panelList[i].Definition.Material != null && panelList[i].Definition.Material.InternalName == et.InternalName)
                            {
                                break;
                            }
                            if ((panelList[i].Definition.Material == null ||
                                panelList[i].Definition.Material.DisplayName == null) &&
                                et.InternalName == "Multi")
							{
                                break;
							}
                            indexFound++;
                        }
                        // As for bars, checked cut classes act as a filter, but here only whether
                        // any IsPanel entry exists matters.
                        if (indexFound == checkedExtendedTagging.Count || (checkedCutClasses.Count > 0 && checkedCutClasses.TakeWhile(t => !t.IsPanel).Count() == checkedCutClasses.Count))
                        {
                            continue;
                        }
                        string tagString = checkedExtendedTagging[indexFound].Tag;
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    else if (taggingMode == TaggingMode.ExtendedItemnumber)
                    {
                        int indexFound = checkedExtendedTagging.TakeWhile(t => !(panelList[i].Definition.ItemNumber.Value == t.InternalName)).Count();
                        if (indexFound == checkedExtendedTagging.Count || (checkedCutClasses.Count > 0 && checkedCutClasses.TakeWhile(t => !t.IsPanel).Count() == checkedCutClasses.Count))
                        {
                            continue;
                        }
                        string tagString = checkedExtendedTagging[indexFound].Tag;
                        currentTag = new Tag(tagString, tagPrefixes[tagString]);
                        tagPrefixes[tagString]++;
                    }
                    panelList[i].Tag = currentTag;
                    for (int j = i + 1; j < partsCount; j++)
                    {
                        if (partComparer.AreEqual(panelList[i], panelList[j]))
                        {
                            panelList[j].Tag = currentTag;
                        }
                    }
                }
            }
        }
    }
}
