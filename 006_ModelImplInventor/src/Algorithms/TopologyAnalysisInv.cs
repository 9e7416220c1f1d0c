/*
 * Gathers the face proxies of every given planar surface and the edge proxies of those faces, then
 * has AxisFactory create an axis for the framework.
 */
using Inventor;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace Model.Impl.Inventor.Algorithms
{
    using Axis = PRIBEREN.Model.Axis;

    public class TopologyAnalysisInv : TopologyAnalysis
    {
        public Axis CreateAxis (ISegment3D geometry, List<IPlanarSurface> surfaces, IElementFramework framework)
        {
            List<FaceProxy> faceProxies = new List<FaceProxy> ();

            foreach (IPlanarSurface surface in surfaces)
            {
                // Each surface must be a SurfaceInv; for any other type the cast yields null and
                // this call throws.
                faceProxies.AddRange ((surface as SurfaceInv).GetFaceProxies ());
            }
     
            List<EdgeProxy> edgeProxies = new List<EdgeProxy> ();

            foreach (FaceProxy faceProxy in faceProxies)
            {
                foreach (EdgeProxy edge in faceProxy.Edges)
                {
                    edgeProxies.Add (edge);
                }
            }

            // A framework that is not an ElementFrameworkImpl reaches the factory as null.
            return AxisFactory.Create ((framework as ElementFrameworkImpl), null, true, true);

        }
    }
}
