using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The drawing windows as the add-in's buttons make them, on the Inventor stand-in.</summary>
    [Collection(nameof(ElementTests))]
    public class DrawingWindowTests
    {
        /// <summary>The bars the drawing's sheets show, in sheet order.</summary>
        static IEnumerable<BarID> SheetBars(DrawingDocument drawing)
            => drawing.Sheets.Cast<Sheet>().Select(sheet => BarID.Get(AttributeHelper.GetGenData(sheet, false)));

        /// <summary>The bar's part hidden in the element, as the user hides it in the host.</summary>
        static void Hide(ElementTests host, IBar bar) => host.App.CurrentObject.GetNativeObjectOrProxy(bar.PartChains.Single().Segments.Single()).Visible = false;

        [Fact]
        public void DrawingHasASheetPerVisibleBarAndTheUpdateFollowsTheChosenObjects()
        {
            using (var host = new ElementTests())
            {
                // a drawing template in the data folder, where the window looks first
                Directory.CreateDirectory(host.App.Settings.DataFolder);
                System.IO.File.WriteAllText(System.IO.Path.Combine(host.App.Settings.DataFolder, "Sheet.idw"), "");
                var bars = new[] { host.AddBar(), host.AddBar(new Point3D(0, 100, 0)), host.AddBar(new Point3D(0, 200, 0)) };
                Hide(host, bars[2]);
                var inventor = (Application)host.App.PlatformApplication;

                // "Sichtbarkeitsfilter", the window's first choice of objects
                var create = host.ViewModel<CreateManufacturingDrawingVM>("CreateManufacturingDrawing");
                create.Name = "Frame";
                CommandVMTests.Apply(create);

                var drawing = inventor.Documents.OfType<DrawingDocument>().Single();
                Assert.Equal("Frame", drawing.DisplayName);
                Assert.Equal(new[] { bars[0].Id, bars[1].Id }, SheetBars(drawing));

                // a new bar and the second one hidden: the update of the visible objects adds the
                // one's sheet and deletes the other's
                var added = host.AddBar(new Point3D(0, -100, 0));
                Hide(host, bars[1]);
                // with the element active there is no drawing to update, and no window
                Assert.Null(host.ViewModel<DwgUpdateVM>("DwgUpdate"));
                inventor.ActiveDocument = drawing;
                var update = host.ViewModel<DwgUpdateVM>("DwgUpdate");
                update.MdoFilter = ManufacturingDrawingObjectsFilter.Visible;
                update.DoDelete = true;
                CommandVMTests.Apply(update);

                Assert.Equal(new[] { bars[0].Id, added.Id }, SheetBars(drawing));

                // tagged through the Tagging window, the equal bars share one sheet of their amount
                inventor.ActiveDocument = host.Assembly;
                var tagging = host.ViewModel<TaggingVM>("Tagging");
                tagging.AllCategoriesSelectedTag = "T-";
                tagging.CmdApply.Execute(null);
                host.App.ResetCurrentElement();
                // the template chosen before is gone: the next window does not keep it
                System.IO.File.Delete(System.IO.Path.Combine(host.App.Settings.DataFolder, "Sheet.idw"));
                System.IO.File.WriteAllText(System.IO.Path.Combine(host.App.Settings.DataFolder, "Other.idw"), "");
                create = host.ViewModel<CreateManufacturingDrawingVM>("CreateManufacturingDrawing");
                Assert.Null(create.SelectedTemplate);
                create.SelectedTemplate = "Other.idw";
                create.Name = "Tagged";
                create.SelectedObjectsFilter = ManufacturingDrawingObjectsFilter.All;
                CommandVMTests.Apply(create);

                var tagged = inventor.Documents.OfType<DrawingDocument>().Last();
                Assert.Equal(new[] { "T-001 - Frame: 3", "T-002 - Frame: 1" }, tagged.Sheets.Cast<Sheet>().Select(sheet => sheet.Name + ": " + sheet.CustomTables[1].Rows[1][1].Value));
            }
        }

        [Fact]
        public void BarsOfALogiKalElementGetNoSheet()
        {
            using (var host = new WindowHost("Facade"))
            {
                Directory.CreateDirectory(host.App.Settings.DataFolder);
                System.IO.File.WriteAllText(System.IO.Path.Combine(host.App.Settings.DataFolder, "Sheet.idw"), "");
                // the facade's own bar beside an imported elevation
                var bar = host.Element.AddBar(new Axis(new Point3D(0, -100, 0), new Point3D(100, -100, 0), new UnitVector3D(0, 0, 1)), new BarVariantDefinition(ElementTests.NewBarDefinition()));
                PRIBEREN.Tests.LogiKal.PriviTiaV3Tests.OnMarkedElevation(host, PRIBEREN.Tests.LogiKal.PriviTiaV3Tests._Elevation, () => PRIBEREN.Tests.LogiKal.PriviTiaV3Tests.Import(host));

                var create = host.ViewModel<CreateManufacturingDrawingVM>("CreateManufacturingDrawing");
                create.SelectedTemplate = "Sheet.idw";
                create.Name = "Facade";
                CommandVMTests.Apply(create);

                Assert.Equal(new[] { bar.Id }, SheetBars(host.Host.Documents.OfType<DrawingDocument>().Single()));
            }
        }
    }
}
