/*
 * Export ignores both the mesh and the file name and always returns true.
 */
using System.Windows.Media.Media3D;

namespace PRIBEREN.ViewModels.Exporters.PRIBEREN.Model.Exporters
{
    public static class StepExporter
    {
        // ステップファイル化
        public static bool Export(MeshGeometry3D mesh, string fullFileName)
        {
            return true;
        }
    }
}
