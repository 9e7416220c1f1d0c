using System.IO;
using System.Linq;
using Inventor;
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
        [Fact]
        public void DrawingHasASheetPerBarAndTheUpdateAddsTheSheetOfANewBar()
        {
            using (var host = new ElementTests())
            {
                // a drawing template in the data folder, where the window looks first
                Directory.CreateDirectory(host.App.Settings.DataFolder);
                System.IO.File.WriteAllText(System.IO.Path.Combine(host.App.Settings.DataFolder, "Sheet.idw"), "");
                host.AddBar();
                host.AddBar(new Point3D(0, 100, 0));
                var inventor = (Application)host.App.PlatformApplication;

                var create = host.ViewModel<CreateManufacturingDrawingVM>("CreateManufacturingDrawing");
                create.Name = "Frame";
                CommandVMTests.Apply(create);

                var drawing = inventor.Documents.OfType<DrawingDocument>().Single();
                Assert.Equal("Frame", drawing.DisplayName);
                Assert.Equal(2, drawing.Sheets.Count);

                host.AddBar(new Point3D(0, -100, 0));
                inventor.ActiveDocument = drawing;
                var update = host.ViewModel<DwgUpdateVM>("DwgUpdate");
                CommandVMTests.Apply(update);

                Assert.Equal(3, drawing.Sheets.Count);
            }
        }
    }
}
