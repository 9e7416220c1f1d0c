using System.Windows.Media.Media3D;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// One mesh with its material, drawn by the 3D preview box.
    /// </summary>
    public class GeometryPreviewItem3D
    {
        public GeometryPreviewItem3D(MeshGeometry3D mesh, Material material)
        {
            Mesh = mesh;
            Material = material;
        }

        public MeshGeometry3D Mesh { get; }

        public Material Material { get; }
    }
}
