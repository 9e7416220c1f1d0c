/*
 * Computes section properties of material profiles by drawing them into a hidden sketch in a
 * scratch part document and reading the sketch's region properties. Each computation runs inside a
 * transaction that is aborted afterwards, so the document is left unchanged. The scratch document
 * is created once and invisibly, and its internal name is kept in a static field so later
 * instances find and reuse it until CloseWorkDocument closes it.
 */
namespace Model.Impl.Inventor.Helpers
{
    using System;
    using global::Inventor;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Geometry;

    public class ProfileHelper : IDisposable
    {
        private global::Inventor.PartDocument _WorkPart;
        private global::Inventor.PartComponentDefinition _ComponentDefinition;
        private global::Inventor.TransientGeometry _Geometry;
        private global::Inventor.Application _Application;
        /// <summary>
        /// This is shared by all instances and is set only when a new scratch document is created.
        /// </summary>
        private static string _PreviousFileName = null;

        public ProfileHelper(global::Inventor.Application app)
        {
            _Application = app;
            _WorkPart = FindWorkDocument(app);

            if (_WorkPart == null)
            {
                // Creating the document is wrapped in a transaction that is ended, so the document
                // persists.
                global::Inventor.Transaction trans = _Application.TransactionManager._StartUnidentifiedTransaction();
                DocumentTypeEnum  documentType = DocumentTypeEnum.kPartDocumentObject;
                // The false argument creates the document without a visible window.
                _WorkPart = _Application.Documents.Add(documentType, _Application.GetTemplateFile(documentType), false) as global::Inventor.PartDocument;
                _PreviousFileName = _WorkPart.InternalName;
                trans.End();
            }

            _ComponentDefinition = _WorkPart.ComponentDefinition;
            _Geometry = _Application.TransientGeometry;
        }

        public ProfileProperties GetProperties(MaterialProfiles profiles, PRIBEREN.Model.Definitions.Properties.Material material)
        {
            // Every change below, including the work plane, the sketch and the profile, is
            // discarded by the abort in finally, whether the calculation succeeds or throws. The
            // values are read before that abort.
            var trans = _Application.TransactionManager._StartUnidentifiedTransaction();

            try
            {
                var wpl = _ComponentDefinition.WorkPlanes.AddFixed(_Geometry.CreatePoint(0, 0, 0), _Geometry.CreateUnitVector(1, 0, 0), _Geometry.CreateUnitVector(0, 1, 0), true);
                var sketch = _ComponentDefinition.Sketches.Add(wpl);
                sketch.Visible = false;
                sketch.DeferUpdates = true;

                var lines = sketch.SketchLines;
                var arcs = sketch.SketchArcs;

                SketchBlockHelper.ImportProfiles(lines, arcs, in profiles, null);

                var aluMaterial = _ComponentDefinition.GetMaterial(material.Family);
                var profile = sketch.Profiles.AddForSolid(true);

                // The density and the area are multiplied and scaled by 0.1.
                var profileMass = new Kilogramm(aluMaterial.Density * profile.RegionProperties.Area * 0.1);

                profile.RegionProperties.PrincipalMomentsOfInertia(out var ixx, out var iyy, out var izz);

                // The area is converted from square centimetres by multiplying by 100, so 5
                // becomes 500. The moments ixx and iyy are passed as returned, and izz is
                // discarded.
                return new ProfileProperties(
                    profile.RegionProperties.Area * 1e2,
                    new Centimeter(profile.RegionProperties.Perimeter).ToMillimeter(),
                    profileMass,
                    ixx,
                    iyy);
            }
            finally
            {
                trans.Abort();
            }

        }

        /// <summary>
        /// Only drops the references; the scratch document stays open for the next instance to
        /// reuse.
        /// </summary>
        public void Dispose()
        {
            _WorkPart = null;
            _ComponentDefinition = null;
            _Geometry = null;
            _Application = null;
        }

        /// <summary>
        /// Returns null if no scratch document has been created yet, or if it is no longer among
        /// the open documents.
        /// </summary>
        private static PartDocument FindWorkDocument(global::Inventor.Application app)
        {
            if (string.IsNullOrWhiteSpace(_PreviousFileName))
            {
                return null;
            }

            foreach (_Document item in app.Documents)
            {
                if (item is PartDocument partDocument && partDocument.InternalName == _PreviousFileName)
                {
                    return partDocument;
                }
            }

            return null;
        }

        /// <summary>
        /// Close(true) closes without saving. The stored name is kept, so the next constructor
        /// finds nothing and creates a new document, recording its name in place of the old one.
        /// </summary>
        public static void CloseWorkDocument(global::Inventor.Application app)
        {
            var partDocument = FindWorkDocument(app);
            partDocument?.Close(true);
        }
    }
}
