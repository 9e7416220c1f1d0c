/*
 * Two small records tie a tag string to what it labels: CutClassTagging pairs a display name and
 * panel side with a tag and a panel flag, and ExtendedTagging pairs an internal name with a tag.
 */
using PRIBEREN.Model.Enums;

namespace PRIBEREN.Model.Algorithms.Tagging
{
    public class CutClassTagging
    {
        public CutClassTagging(string displayName, PanelSide panelSide, string tag, bool isPanel)
        {
            DisplayName = displayName;
            PanelSide = panelSide;
            Tag = tag;
            IsPanel = isPanel;
        }

        public string DisplayName { get; }
        public PanelSide PanelSide { get; }
        /// <summary>
        /// Tag and IsPanel can still be changed after construction, while DisplayName and PanelSide
        /// are fixed by the constructor.
        /// </summary>
        public string Tag { get; set; }
        public bool IsPanel { get; set; }
    }

    public class ExtendedTagging
    {
        public ExtendedTagging(string internalName, string tag)
        {
            InternalName = internalName;
            Tag = tag;
        }
        public string InternalName { get; }
        public string Tag { get; }
    }
}
