// Stand-in for PRIBEREN.GeometryModel's IFC reader contract, as the IFC import dialog (010 IfcImportVM) calls it.
using PRIBEREN.GeometryModel.Geometry;

using System.Collections.Generic;

namespace PRIBEREN.GeometryModel.Reader
{
    /// <summary>The IFC entity types the import can read.</summary>
    public enum IfcObjectType
    {
        Covering,
        Alignment,
        Roof,
        Slab,
        ElementComponent,
        CurtainWall,
        Window,
        Footing,
        BuildingElementProxy,
        Railing,
        Pile,
        Plate,
        Ramp,
        Space,
        Column,
        Beam,
        StructuralMember,
        TransportElement,
        Stair,
        Door,
        Furnishing,
        DistributionElement,
        Wall
    }

    /// <summary>Reports the progress of reading, in percent.</summary>
    public delegate void IfcProgress(int percentProgress, object userState);

    /// <summary>Reads the surfaces of the given entity types from an IFC file.</summary>
    public interface IIfcReader
    {
        SurfaceData ReadObjects(string fileName, List<IfcObjectType> objectTypes, IfcProgress progress);
    }
}
