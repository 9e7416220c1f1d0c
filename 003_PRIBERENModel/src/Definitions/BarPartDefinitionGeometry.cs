/*
 * Holds the geometry of a bar part definition: its material profiles, the cut contour as one
 * region, optional notch regions and help segments.
 */
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Definitions
{
    public class BarPartDefinitionGeometry
    {
        public BarPartDefinitionGeometry(MaterialProfiles profiles, IList<ISegment2D> cutContour)
        {
            MaterialProfiles = profiles;
            var profile = new MaterialProfile(cutContour);
            // Only the first region built from the segments is kept, or null if there is none.
            // Notches and help geometry stay null with this constructor.
            CutContour = profile.Regions.FirstOrDefault();
        }

        public BarPartDefinitionGeometry(MaterialProfiles profiles,
            MaterialRegion cutContour,
            MaterialRegions notchContours,
            List<ISegment2D> helpGeometry)
        {
            MaterialProfiles = profiles;
            CutContour = cutContour;
            NotchContours = notchContours;
            HelpGeometry = helpGeometry;
        }

        public MaterialProfiles MaterialProfiles { get; }
        public MaterialRegion CutContour { get; }
        public MaterialRegions NotchContours { get; }
        public List<ISegment2D> HelpGeometry { get;  }
    }
}
