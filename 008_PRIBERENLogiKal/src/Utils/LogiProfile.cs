/*
 * Read-only record of one LogiKal profile: id, profile name, supplier, custom name, 3D matrix,
 * length, axis, bounding box paired with its transform, alignment flag and optional machinings.
 * Constructor values are stored without checks.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiProfile
    {
        public LogiProfile(string id, string logiProfileName, string supplier, string customName, Matrix3D mtx, double length, Axis axis, 
                            (BBox3D bBox, Matrix3D transfMatrix) boundingBox, bool isRightAlignment, List<MachiningExportData> logiMachinings = null)
        {
            _Id = id;
            _ProfileName = logiProfileName;
            _Supplier = supplier;
            _CustomName = customName;
            _Mtx = mtx;
            _Length = length;
            _Axis = axis;
            _BoundingBox = boundingBox;
            _IsRightAlignment = isRightAlignment;
            _LogiMachinings = logiMachinings;
        }

        public string Id
        {
            get { return _Id; }
        }

        public string ProfileName
        {
            get { return _ProfileName; }
        }

        public string Supplier
        {
            get { return _Supplier; }
        }

        public string CustomName
        {
            get { return _CustomName; }
        }

        public Matrix3D Mtx
        {
            get { return _Mtx; }
        }

        public double Length
        {
            get { return _Length; }
        }

        /// <summary>
        /// Returns the axis passed to the constructor under the name Route.
        /// </summary>
        public Axis Route
        {
            get { return _Axis; }
        }

        /// <summary>
        /// Same tuple as the field. Element names exist only at compile time, so here the parts are
        /// Item1 and Item2.
        /// </summary>
        public (BBox3D, Matrix3D) BoundingBox
        {
            get { return _BoundingBox; }
        }

        public bool IsRightAlignment
        {
            get { return _IsRightAlignment; }
        }

        public List<MachiningExportData> LogiMachinings
        {
            get { return _LogiMachinings; }
        }

        #region "Private Fields"

        string _Id;
        string _ProfileName;
        string _Supplier;
        string _CustomName;
        double _Length;
        Matrix3D _Mtx;
        Axis _Axis;
        (BBox3D bBox, Matrix3D transfMatrix) _BoundingBox;
        bool _IsRightAlignment;
        List<MachiningExportData> _LogiMachinings;
        #endregion
    }
}
