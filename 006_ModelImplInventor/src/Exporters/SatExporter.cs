/*
 * Exports a bar part segment's geometry to a SAT or STEP file through Inventor translator add-ins.
 * Export resolves the segment to its occurrence and copies bodies as transient B-Rep: the first
 * body of each direct sub-occurrence, or of the occurrence itself when it has none. It reorients
 * each copy with a fixed axis-swap matrix. surfaceBodiesToSAT puts the copies in a hidden part
 * document inside a transaction, saves it with the translator picked by the output type, then
 * aborts the transaction. Exceptions while writing come back as ExportResult values.
 */
using System.Collections.Generic;
using System.Linq;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using Inventor;
using System;

namespace Model.Impl.Inventor.Exporters
{
    public class SatExporter
    {
        /// <summary>
        /// noBodies means there is nothing to export, noAddin means the translator was not found,
        /// and Errors means the writing step threw.
        /// </summary>
        public enum ExportResult {
            ok,
            noBodies,
            noAddin,
            Errors
        };


        public SatExporter() { }


        public ExportResult Export(IBarPartSegment segment, string sat_outputname, int outputtype) {
            var surfaceBodies = new List<SurfaceBody>();
            var occurrence = ComponentHelper.GetNativeObjectOrProxy(segment);
            var transientBRep = (occurrence.Application as Application)?.TransientBRep;
            var transientGeometry = (occurrence.Application as Application)?.TransientGeometry;

            // SetCoordinateSystem takes origin, X, Y and Z axes, so world Z, X and Y become the
            // new axes; the inverse maps (x, y, z) to (z, x, y), e.g. (1, 2, 3) becomes (3, 1, 2).
            var cs = transientGeometry.CreateMatrix();
            var vectorZ = transientGeometry.CreateVector(0, 0, 1);
            var vectorX = transientGeometry.CreateVector(1, 0, 0);
            var vectorY = transientGeometry.CreateVector(0, 1, 0);
            cs.SetCoordinateSystem(transientGeometry.CreatePoint(0, 0, 0), vectorZ, vectorX, vectorY);
            cs.Invert();

            if (occurrence.SubOccurrences.Count > 0)
            {
                foreach (ComponentOccurrence subocc in occurrence.SubOccurrences)
                {
                    if (subocc.SurfaceBodies.Count > 0)
                    {
                        // Inventor collections are 1-based, so only the first body is taken;
                        // transforming the transient copy leaves the model's own body unchanged.
                        var body = transientBRep.Copy(subocc.SurfaceBodies[1]);
                        transientBRep.Transform(body, cs);
                        surfaceBodies.Add(body);
                    }
                }
            } else if (occurrence.SurfaceBodies.Count > 0)
            {
                var body = transientBRep.Copy(occurrence.SurfaceBodies[1]);
                transientBRep.Transform(body, cs);
                surfaceBodies.Add(body);
            }
            if (surfaceBodies.Count == 0)
                return ExportResult.noBodies;

            return surfaceBodiesToSAT(surfaceBodies, sat_outputname, outputtype);
        }




        /// <summary>
        /// Everything done here runs in one transaction that is aborted after saving, which rolls
        /// back the changes made for the temporary document.
        /// </summary>
        ExportResult surfaceBodiesToSAT(ICollection<SurfaceBody> bodies, string outputname, int outputtype)
        {
            var body1 = bodies?.FirstOrDefault();
            if (body1 == null) return ExportResult.noBodies;
            try {
                var Document2 = bodies.First().Application as Application;

                var transaction1 = Document2.TransactionManager.StartTransaction(Document2.ActiveDocument, "Add Component");
                var file = Document2.FileManager.GetTemplateFile(DocumentTypeEnum.kPartDocumentObject,
                       ComponentHelper.IsImperial(Document2.ActiveDocument) ? SystemOfMeasureEnum.kEnglishSystemOfMeasure : SystemOfMeasureEnum.kMetricSystemOfMeasure,
                       DraftingStandardEnum.kDefault_DraftingStandard, Type.Missing);
                var Part3Doc = Document2.Documents.Add(DocumentTypeEnum.kPartDocumentObject, file, false) as PartDocument;
                Part3Doc.DisplayName = "SatExport1";
                var comp = Part3Doc.ComponentDefinition;

                foreach (var surfaceBody in bodies) {
                    comp.Features.NonParametricBaseFeatures.Add(surfaceBody);
                }

                var empty3 = "";

                TranslatorAddIn translatorAddIn = Document2.ApplicationAddIns.get_ItemById("{89162634-02B6-11D5-8E80-0010B541CD80}") as TranslatorAddIn;
                // Types 1 and 3 switch to the second add-in and a .step extension, e.g. outputname
                // bar gives bar.step; 0 and 2 keep the first add-in and .sat; any other value
                // assigns no file name.
                switch (outputtype)
                {
                    case 0: empty3 = outputname + ".sat"; break;
                    case 1: case 3:
                        translatorAddIn = Document2.ApplicationAddIns.get_ItemById("{90AF7F40-0C01-11D5-8E83-0010B541CD80}") as TranslatorAddIn;
                        empty3 = outputname + ".step";
                        break;
                    case 2: empty3 = outputname + ".sat"; break;
                }
                if (translatorAddIn == null)
                    return ExportResult.noAddin;

                var transientObjects = Document2.TransientObjects;
                var context = transientObjects.CreateTranslationContext();
                var opt = transientObjects.CreateNameValueMap();
                // The file is written only when the translator reports save-copy options for this
                // document; otherwise nothing is saved and ok is still returned.
                if (translatorAddIn.get_HasSaveCopyAsOptions(Part3Doc, context, opt)) {
                    context.Type = IOMechanismEnum.kFileBrowseIOMechanism;
                    var medium = transientObjects.CreateDataMedium();
                    medium.FileName = empty3;
                    translatorAddIn.SaveCopyAs(Part3Doc, context, opt, medium);
                }

                transaction1.Abort();
            }
            catch (Exception) {
                return ExportResult.Errors;
            }

            return ExportResult.ok;
        }
    }
}
