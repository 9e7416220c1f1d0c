// Stand-in for PRIBEREN.GeometryModel's entity generator contract, as the IFC import dialog (010 IfcImportVM) calls it.
using PRIBEREN.GeometryModel.Geometry;

using System.Threading;

namespace PRIBEREN.GeometryModel.ObjectGenerator
{
    /// <summary>
    /// Writes the read surfaces as entities into a new drawing made from a template; the counts
    /// let the caller show the progress while it runs.
    /// </summary>
    public interface IEntityGenerator
    {
        int CurrentMeshCount { get; }

        int MaximumMeshCount { get; }

        void GenerateEntities(SurfaceData surfaceData, string exportFileName, string templateFileName, bool tryCreateSolid, CancellationToken cancellationToken);
    }
}
