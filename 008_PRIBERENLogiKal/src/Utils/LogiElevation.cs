/*
 * Two data holders. LogiElevation carries an elevation's project and elevation ids, bars, panels,
 * axes, insertion point and bounds vector in get-only properties. BravatecLogiElevation describes
 * an elevation by project, phase and elevation ids, name, user description and amount.
 */
using PRIBEREN.LogiKal.ApiV3;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiElevation : ILogiElevation
    {
        /// <summary>
        /// The lists are stored as references, so the get-only properties stop reassignment but not
        /// changes to the lists themselves.
        /// </summary>
        public LogiElevation(Guid projGuid, Guid elevGuid,  List<ILogiBar> bars, List<ILogiPanel> panels, List<Axis> axisList,
                            Point3D insertionPoint, Vector3D objectBoundsVecOut)
        {
            ProjGuid = projGuid;
            ElevGuid = elevGuid;
            Bars = bars;
            Panels = panels;
            AxisList = axisList;
            InsertionPoint = insertionPoint;
            ObjectBoundsVecOut = objectBoundsVecOut;
        }

        public Guid ProjGuid { get; }

        public Guid ElevGuid { get; }


        public List<ILogiBar> Bars { get; }

        public List<ILogiPanel> Panels { get; }
        public List<Axis> AxisList { get; }
        public Point3D InsertionPoint { get; }
        public Vector3D ObjectBoundsVecOut { get; }

    }

    /// <summary>
    /// Holds identity and text data only, with no geometry. Every member is read-only after
    /// construction.
    /// </summary>
    public class BravatecLogiElevation
    {
        /// <summary>
        /// amount defaults to 1 when not given and is not checked, so zero or negative values are
        /// stored as they are.
        /// </summary>
        public BravatecLogiElevation(Guid projGuid, Guid phaseGuid, Guid elevGuid, string name, string userDescription, int amount = 1)
        {
            _ProjGuid = projGuid;
            _PhaseGuid = phaseGuid;
            _ElevGuid = elevGuid;
            _Name = name;
            _UserDescription = userDescription;
            _Amount = amount;
        }
        public Guid ProjectGuid
        {
            get { return _ProjGuid; }
        }
        public Guid PhaseGuid
        {
            get { return _PhaseGuid; }
        }

        public Guid ElevationGuid
        {
            get { return _ElevGuid; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public string UserDescription
        {
            get { return _UserDescription; }
        }

        public int Amount
        {
            get { return _Amount; }
        }

        #region "Private Fields"

        Guid _ProjGuid;
        Guid _PhaseGuid;
        Guid _ElevGuid;
        string _Name;
        string _UserDescription;
        int _Amount;

        #endregion
    }

}
