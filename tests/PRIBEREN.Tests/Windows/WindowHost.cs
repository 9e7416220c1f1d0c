using System;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The add-in activated on an element assembly of the stand-in host, its windows' view models made as the buttons make them.</summary>
    public class WindowHost : IDisposable
    {
        /// <summary>The ERP factory keeps what it first finds (the panel windows ask it): its folder is set before.</summary>
        readonly string _ErpFolder = PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value;
        internal readonly Application Host = new Application();
        internal readonly AssemblyDocument Assembly;
        readonly AddInServer _Server = new AddInServer();
        internal readonly IApplication App;

        /// <summary>The active assembly is an element, or a facade when so named.</summary>
        internal WindowHost(string componentType = "Element")
        {
            Assembly = (AssemblyDocument)Host.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject);
            Assembly.ComponentDefinition.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, componentType);
            Host.ActiveDocument = Assembly;
            _Server.Activate(new ApplicationAddInSite(Host), true);
            App = (IApplication)_Server.AutomationInterface;
        }

        public void Dispose() => _Server.Deactivate();

        internal IElement Element => App.CurrentObject.Source;

        /// <summary>The view model of the command's window, as its button makes it.</summary>
        internal T ViewModel<T>(string command) => (T)((InvCommand)App.GetCommandByName(command)).CreateViewModel();

        /// <summary>The user's picks in the host, in order.</summary>
        internal void Pick(params object[] entities)
        {
            foreach (var entity in entities)
                Host.CommandManager.PendingPicks().Enqueue(entity);
        }

        /// <summary>A framework part of one thin plate, 100 x 100 cm, placed at x in the element; its top face.</summary>
        internal FaceProxy AddFrameworkFace(double x)
        {
            var geometry = Host.TransientGeometry;
            var framework = ((PartDocument)Host.Documents.Add(DocumentTypeEnum.kPartDocumentObject)).ComponentDefinition;
            framework.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, "Framework");
            var sketch = framework.Sketches.Add(framework.WorkPlanes[3]);
            sketch.SketchLines.AddAsTwoPointRectangle(geometry.CreatePoint2d(0, 0), geometry.CreatePoint2d(100, 100));
            framework.Features.ExtrudeFeatures.AddByDistanceExtent(sketch.Profiles.AddForSolid(), 0.1, PartFeatureExtentDirectionEnum.kPositiveExtentDirection, PartFeatureOperationEnum.kNewBodyOperation);
            var matrix = geometry.CreateMatrix();
            matrix.SetTranslation(geometry.CreateVector(x, 0, 0));
            var occurrence = Assembly.ComponentDefinition.Occurrences.AddByComponentDefinition(framework, matrix);
            App.ResetCurrentElement();
            return (FaceProxy)occurrence.SurfaceBodies[1].Faces.Cast<Face>().First(f => ((global::Inventor.Plane)f.Geometry).Normal.Z > 0.9);
        }

        /// <summary>The occurrence of a bar, panel, fastener or element in the host, as the user picks it.</summary>
        internal static ComponentOccurrence Occurrence(IInstanceRef instance) => (ComponentOccurrence)instance.PlatformObject.NativeObject;
    }
}
