/*
 * Record of one bar part as read from LogiKal: its id, axis, 2D matrix, definition, cut data,
 * machinings, supplier, cut class, custom name, main-part flag and profile XML hash. Constructor
 * values are stored without checks. Only CutClass and IsProfileAxisInverted can change after
 * construction.
 */
using PRIBEREN.LogiKal.ApiV3;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiBarPart: ILogiBarPart
    {
        public LogiBarPart(Guid guid, Axis axis, Matrix2D mtx,
        IBarPartDefinition barPartDefinition, ILogiCutData cutData, List<ILogiMachining> machiningData, string supplier, CutClassData cutClass, string customName, bool isMainPart, string profileXmlHash)
        {
            _Guid = guid;
            _Axis = axis;
            _Mtx = mtx;
            _BarPartDefinition = barPartDefinition;
            _CutData = cutData;
            _MachiningData = machiningData;
            _Supplier = supplier;
            _CutClass = cutClass;
            _CustomName = customName;
            _IsMainPart = isMainPart;
            _ProfileXmlHash = profileXmlHash;
            // Always starts as false. Only the setter changes it.
            _IsProfileAxisInverted = false;
        }

        public Guid Guid 
        {
            get { return _Guid; } 
        }

        public Axis Axis
        {
            get { return _Axis; }
        }

        public Matrix2D Mtx
        {
            get { return _Mtx; }
        }

        public IBarPartDefinition BarPartDefinition
        {
            get { return _BarPartDefinition; }
        }

        public ILogiCutData CutData
        {
            get { return _CutData; }
        }

        public List<ILogiMachining> MachiningData
        {
            // Returns the list reference given to the constructor, so changes to it are shared
            // with whoever built the part.
            get { return _MachiningData; }
        }

        public string Supplier 
        {
            get { return _Supplier; }
        }

        /// <summary>
        /// One of the two settable members, so the cut class can be replaced after the part is
        /// built.
        /// </summary>
        public CutClassData CutClass
        {
            get { return _CutClass; }
            set { _CutClass = value; }
        }

        public string CustomName
        {
            get { return _CustomName; }
        }

        public bool IsMainPart 
        {
            get { return _IsMainPart; }
        }

        public string ProfileXmlHash
        {
            // Stored exactly as passed. This class does not compute it or check it.
            get { return _ProfileXmlHash; }
        }

        public bool IsProfileAxisInverted
        {
            get { return _IsProfileAxisInverted; }
            set { _IsProfileAxisInverted = value; }
        }

        #region "Private Fields"

        Guid _Guid;
        Axis _Axis;
        Matrix2D _Mtx;
        IBarPartDefinition _BarPartDefinition;
        ILogiCutData _CutData;
        List<ILogiMachining> _MachiningData;
        string _Supplier;
        CutClassData _CutClass;
        string _CustomName;
        bool _IsMainPart;
        string _ProfileXmlHash;
        bool _IsProfileAxisInverted;
        #endregion
    }
}
