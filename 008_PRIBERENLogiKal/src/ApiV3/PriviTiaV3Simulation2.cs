/*
 * Replaces the base simulation's fixed test geometry with an elevation read from a user-chosen XML
 * file. A cancelled dialog gives a null path, which File.Exists rejects, so the method returns 0
 * without touching the element. Otherwise the parsed elevation, read with an identity transform,
 * is passed to PriviTiaV3.ImportElevation together with a placeholder ElevationInfoDummy and a
 * freshly generated catalog Guid.
 */
using PRIBEREN.LogiKal.Utils;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRIBEREN.LogiKal.ApiV3
{
    public class PriviTiaV3Simulation2 : PriviTiaV3Simulation
    {
        #region Constructors
        internal PriviTiaV3Simulation2(ModelRequester modelRequester) : base(modelRequester)
        {
        }
        #endregion Constructors

        public override int ImportElevation(IElement elevation, Guid ProjectId, Guid elevationId, ICollection<BarPartDefinition> existingParts = null)
        {
            string myOutputFileName = FileSelectionDialog();
            if (!File.Exists(myOutputFileName))
                return 0;
            ILogiElevation logiElevation = XmlParser.LogiImportElevationXml(ProjectId, existingParts, myOutputFileName, Matrix3D.Identity);
            var elevationInfo = new ElevationInfoDummy(elevationId);
            Guid catalogGuid = Guid.NewGuid();

            return PriviTiaV3.ImportElevation(elevation, logiElevation, ProjectId, elevationId, catalogGuid, elevationInfo);
        }
    }
}
