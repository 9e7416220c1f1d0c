/*
 * Main bar part definition that carries an orientation line and a lazily computed profile height.
 * The height is cached on first read and cleared whenever the geometry is transformed or the
 * object is deserialized, so the next read recomputes it from the current profiles. Copying into
 * an extender maps the orientation line onto the extender's connection line.
 */
#region

using System;
using System.Runtime.Serialization;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;

#endregion

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    internal class MainPartDefinition : BarPartDefinition, IMainPartDefinition
    {
        internal MainPartDefinition(BarPartDefinitionGeometry geometry) : base(geometry)
        {
        }

        [DataMember]
        public LineSegment2D OrientationLine { get; set; }

        private Millimeter _ProfileHeight;
        public Millimeter ProfileHeight 
        {
            get 
            {
                if (_ProfileHeight == null) 
                {
                    // A panel side of Both is measured on the default panel side. The computed
                    // value is taken as centimeters and converted to millimeters.
                    _ProfileHeight = new Centimeter(CalculateProfileHeight(PanelSide == PanelSide.Both ? DefaultPanelSide : PanelSide, OrientationLine, Profiles)).ToMillimeter();
                }
                return _ProfileHeight;
            }
        }

        public void Copy(bool copyID, IExtenderPartDefinition dest)
        {
            BarPartDefinition.Copy(this, dest as BarPartDefinition, copyID);
            dest.ConnectionLine = OrientationLine?.Copy() as LineSegment2D;
        }

        /// <summary>
        /// Extender destinations take the converting path. Any other destination that is not a main
        /// part throws. A null destination yields a new main part.
        /// </summary>
        public override IBarPartDefinition Copy(bool copyID, IBarPartDefinition destination = null)
        {
            if (destination is IExtenderPartDefinition dest)
            {
                Copy(copyID, dest);
                return destination;
            }

            if (destination != null && !(destination is MainPartDefinition))
            {
                throw new Exception("Wrong destination");
            }

            if (!(destination is MainPartDefinition result)) result = new MainPartDefinition(null);
            base.Copy(copyID, result);
            result.OrientationLine = OrientationLine?.Copy() as LineSegment2D;
            return result;
        }

        public override void TransformGeometry(Matrix2D mtx) 
        {
            base.TransformGeometry(mtx);
            _ProfileHeight = null;
        }
        
        /// <summary>
        /// Measures from the orientation line's start Y to the far edge of the profiles' bounding
        /// box. Example: a line at Y = 2 and a box from Y -3 to 5 give 2 - (-3) = 5 for Inside, and
        /// 5 - 2 = 3 for any other side.
        /// </summary>
        private static double CalculateProfileHeight(PanelSide panelSide, LineSegment2D orientationLine, MaterialProfiles profiles)
        {
            var bBox = profiles.GetBBox();
            var distanceToCenter = orientationLine.StartPoint.Y;
            if (panelSide == PanelSide.Inside)
            {
                return distanceToCenter - bBox.Min.Y;
            }

            return bBox.Max.Y - distanceToCenter;
        }

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) {
			_ProfileHeight = null;
		}
    }
}
